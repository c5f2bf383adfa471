/*
 * Base type for weapon abilities driven by a HUD button. Setup stores the owning handler, the
 * weapon and the button index, then calls the subclass Init, so these fields are ready to use
 * inside Init. The handler field is left out of JSON serialisation.
 */
using System;
using Newtonsoft.Json;

namespace DraraVan
{
    [Serializable]
    public abstract class WeaponSpecialAbility
    {
        protected int buttonIndex;

        [JsonIgnore]
        protected WeaponStatusHandler buttonHandler;

        protected Firearm weapon;

        public void Setup(WeaponStatusHandler weaponButtonHandler, Firearm weapon, int buttonIndex)
        {
            this.buttonIndex = buttonIndex;

            buttonHandler = weaponButtonHandler;
            this.weapon = weapon;

            Init();
        }
        protected abstract void Init();

        public virtual void OnUpdate() {}

        public abstract void OnButtonDown();
        public abstract void OnButtonUp();

        public abstract void OnDestroy();

        public abstract void Reset();
    }
}
