/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace OtherverseCards.Sections.Fate;

public class FateOwnerEffect : MonoBehaviour
{
}
