/*
 * Creates one ActorProfileMeasurementInput per entry and sends each entry's
 * onMeasurementValueChanged on as its own event, with the instancer as sender and the args
 * unchanged, including null args. Initialize and UpdateValues are passed to every entry, and the
 * state queries are true if any entry matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfileMeasurementsInstancer : EntryGenericInstancer<ActorProfileMeasurementInput>
    {
        public event EventHandler<ActorMeasurementValueChangedArgs>                                   onMeasurementValueChanged;

        /// <summary>
        /// Each entry is subscribed as it is created and unsubscribed before it is destroyed, so
        /// removed entries stop raising events.
        /// </summary>
        protected override void OnEntryToBeCreated(ActorProfileMeasurementInput entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onMeasurementValueChanged += Entry_onMeasurementValueChanged;
        }

        protected override void OnEntryToBeDestroyed(ActorProfileMeasurementInput entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onMeasurementValueChanged -= Entry_onMeasurementValueChanged;
        }
        private void Entry_onMeasurementValueChanged(object sender, ActorMeasurementValueChangedArgs args)
        {
            onMeasurementValueChanged?.Invoke(this, args);
        }
        
        public void Initialize(IHaveActorDimensions actorDimensions)
        {
            foreach (var entry in entries)
            {
                entry.Initialize(actorDimensions);
            }
        }
        
        public void UpdateValues()
        {
            foreach (var entry in entries)
            {
                entry.UpdateValues();
            }
        }
        /// <summary>
        /// Any returns false when there are no entries, so an empty list counts as having nothing
        /// selected, empty or incomplete.
        /// </summary>
        public bool AnyFieldSelected()
        {
            return entries.Any(x => x.IsSelected());
        }
        public bool HasEmptyFields()
        {
            return entries.Any(x => x.IsEmpty());
        }
        public bool HasIncompleteFields()
        {
            return entries.Any(x => x.IsIncomplete());
        }
        
        /// <summary>
        /// ToList gives callers a new list, so changing it does not add or remove entries here.
        /// </summary>
        public List<ActorProfileMeasurementInput> GetEntries()
        {
            return entries.ToList();
        }
    }
}
