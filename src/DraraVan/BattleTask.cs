/*
 * Base for one-shot battle steps: Execute runs _Execute only on its first call, so a controller
 * can keep calling it while polling IsFinished, which subclasses set.
 */
using UnityEngine;

namespace DraraVan
{
    public abstract class BattleTask : MonoBehaviour
    {
        public bool IsFinished 
        {
            get;
            protected set; 
        }

        private bool isExecuted;

        public void Execute()
        {
            if(isExecuted == false)
            {
                isExecuted = true;
                _Execute();
            }
        }
        
        protected abstract void _Execute();
    }
}
