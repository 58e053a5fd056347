/*
 * Declares a MonoBehaviour component that has no fields or behaviour of its own.
 */
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    public class KlkDecapitation : MonoBehaviour
    {
    }
}
