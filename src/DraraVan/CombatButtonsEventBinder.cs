/*
 * Connects the combat UI buttons to a PlayerInputController through EventTrigger entries. A click
 * on the skill button casts the skill, and pressing and releasing the destruct button starts and
 * stops the destruct.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DraraVan
{
    public class CombatButtonsEventBinder : MonoBehaviour
    {
        public EventTrigger SkillButton;
        public EventTrigger DestructButton;

        public void Setup(PlayerInputController inputController)
        {
            // Removes earlier skill-button entries so that repeated Setup calls do not stack click
            // handlers on that button.
            this.ClearEvents();
            this.AddEvent(EventTriggerType.PointerClick, (eventData) =>
            {
                inputController.CastSkill();
            }, this.SkillButton);
            // Pointer down and pointer up on the same button give a hold-to-destruct behaviour.
            this.AddEvent(EventTriggerType.PointerDown, (eventData) =>
            {
                inputController.StartDestruct();
            }, this.DestructButton);
            this.AddEvent(EventTriggerType.PointerUp, (eventData) =>
            {
                inputController.StopDestruct();
            }, this.DestructButton);
        }

        private void ClearEvents()
        {
            this.SkillButton.triggers.Clear();
        }

        private void AddEvent(
            EventTriggerType eventType, UnityAction<BaseEventData> action, EventTrigger trigger)
        {
            var entry = new EventTrigger.Entry();
            entry.eventID = eventType;
            entry.callback.AddListener(action);
            trigger.triggers.Add(entry);
        }
    }
}
