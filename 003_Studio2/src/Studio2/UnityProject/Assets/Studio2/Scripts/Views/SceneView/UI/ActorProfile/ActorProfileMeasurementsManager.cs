/*
 * Splits the user-configurable profile dimensions into required and optional lists and gives each
 * list its own instancer. Callers then use the two instancers as one unit. Value changes from
 * either instancer are re-raised with that instancer as sender. Most queries combine both
 * instancers, but RequiredFieldsFilled only checks the required one. RestoreDefaultValues only
 * raises an event; its listeners do the actual reverting.
 */
using System;
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Helper;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfileMeasurementsManager : MonoBehaviour
    {
        [SerializeField] private ActorProfileMeasurementsInstancer _requiredMeasurementsInstancer = default;
        [SerializeField] private ActorProfileMeasurementsInstancer _optionalMeasurementsInstancer = default;

        public event EventHandler<ActorMeasurementValueChangedArgs> onMeasurementValueChange;
        public event EventHandler onMeasurementRevertToDefault;

        /// <summary>
        /// Filled once in Awake and never changed afterwards; the readonly fields keep the same
        /// list instances the instancers are bound to.
        /// </summary>
        private readonly EventList<ActorProfileMeasurement> _requiredMeasurements = new EventList<ActorProfileMeasurement>();
        private readonly EventList<ActorProfileMeasurement> _optionalMeasurements = new EventList<ActorProfileMeasurement> ();

        public int OptionalMeasurementsCount => _optionalMeasurements.Count;

        #region Unity
        private void Awake()
        {
            // Sort the measurements into the appropriate lists
            foreach (var measurement in ActorProfileHelper.s_UserConfigurableProfileDimensions)
            {
                // IsRequired alone decides the list. For example, a dimension with IsRequired
                // false goes to the optional list and adds one to OptionalMeasurementsCount.
                if (measurement.IsRequired)
                {
                    _requiredMeasurements.Add(measurement);
                } else
                {
                    _optionalMeasurements.Add(measurement);
                }
            }

            // Bound only after both lists are fully sorted, so each instancer starts with its
            // complete set.
            _requiredMeasurementsInstancer.SetDataSource(_requiredMeasurements);
            _optionalMeasurementsInstancer.SetDataSource(_optionalMeasurements);

            // One handler serves both instancers; the sender argument tells listeners which one
            // changed.
            _requiredMeasurementsInstancer.onMeasurementValueChanged += onMeasurementValueChanged;
            _optionalMeasurementsInstancer.onMeasurementValueChanged += onMeasurementValueChanged;
        }

        private void OnDestroy()
        {
            _requiredMeasurementsInstancer.onMeasurementValueChanged -= onMeasurementValueChanged;
            _optionalMeasurementsInstancer.onMeasurementValueChanged -= onMeasurementValueChanged;
        }
        #endregion Unity

        #region Public
        private void onMeasurementValueChanged(object sender, ActorMeasurementValueChangedArgs args)
        {
            onMeasurementValueChange?.Invoke(sender, args);
        }

        public void Initialize(IHaveActorDimensions actorDimensions)
        {
            // Both instancers read from the same dimensions source.
            _requiredMeasurementsInstancer.Initialize(actorDimensions);
            _optionalMeasurementsInstancer.Initialize(actorDimensions);
        }

        public void RefreshMeasurementsInputValues()
        {
            _requiredMeasurementsInstancer.UpdateValues();
            _optionalMeasurementsInstancer.UpdateValues();
        }

        public bool IsAnyFieldSelected()
        {
            // Short-circuits: if a required field is selected, the optional instancer is not
            // queried.
            return _requiredMeasurementsInstancer.AnyFieldSelected() || _optionalMeasurementsInstancer.AnyFieldSelected();
        }

        /// <summary>
        /// Builds a new list on each call, with the required entries first and then the optional
        /// ones.
        /// </summary>
        public List<ActorProfileMeasurementInput> GetAllMeasurementValues() 
        {
            List<ActorProfileMeasurementInput> combinedMeasurements = new List<ActorProfileMeasurementInput>();

            combinedMeasurements.AddRange(_requiredMeasurementsInstancer.GetEntries());
            combinedMeasurements.AddRange(_optionalMeasurementsInstancer.GetEntries());

            return combinedMeasurements;
        }

        public bool RequiredFieldsFilled()
        {
            // Empty optional fields do not count here; only required fields must be filled.
            return !_requiredMeasurementsInstancer.HasEmptyFields();
        }

        public bool HasIncompleteFields()
        {
            // Unlike RequiredFieldsFilled, this checks both instancers.
            return _requiredMeasurementsInstancer.HasIncompleteFields() || _optionalMeasurementsInstancer.HasIncompleteFields();
        }

        public void RestoreDefaultValues()
        {
            // Raised with null args.
            onMeasurementRevertToDefault?.Invoke(this, null);
        }
        #endregion Public
    }
}
