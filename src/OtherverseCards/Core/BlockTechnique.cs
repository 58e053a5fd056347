using System.Collections;

namespace OtherverseCards.Core
{
    /// <summary>
    /// A technique fired by the owner's block. OnBlock runs on every client for every block of the
    /// owner; subclasses check IsLocal themselves where only the owner may act.
    /// </summary>
    public abstract class BlockTechnique : Technique
    {
        private Block hooked;

        protected abstract void OnBlock();

        /// <summary>Runs once, on the first frame after the component was added (after every Awake).</summary>
        protected virtual void Started()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            if (data != null && data.block != null)
            {
                hooked = data.block;
                hooked.BlockAction += OnBlock;
            }
            // A coroutine, not Start: subclasses may declare their own Start.
            if (gameObject.activeInHierarchy) StartCoroutine(StartNextFrame());
        }

        /// <summary>Subclasses override and call base.OnDestroy().</summary>
        protected virtual void OnDestroy()
        {
            if (hooked != null) hooked.BlockAction -= OnBlock;
        }

        private IEnumerator StartNextFrame()
        {
            yield return null;
            Started();
        }
    }
}
