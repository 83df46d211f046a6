/*
 * Edits one live streaming connection item (IP, port, data format and included flag) as a list
 * entry. The data format dropdown is filled once per entry with the description of every
 * LiveStreamingDataFormat value. A chosen option is mapped back to the enum by matching that
 * description. The setters write directly into the item and raise a value change, except
 * SetIsCustomItem, which changes the flag without notifying. Deletion is not done here:
 * DeleteConnectionEntry raises onDeleteEntry for the owning manager to forward.
 */
using System;
using Studio.LiveStreamFrames.Structs;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using Studio2.Scripts.Models;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    public class LiveStreamingConnectionEntry : DataViewEntryWithProperty<LiveStreamingConnectionItem>
    {
        [SerializeField] private GenericDropdownField dataFormatDropdownField;

        public event EventHandler<LiveStreamingConnectionItem> onDeleteEntry;

        /// <summary>
        /// Built in OnEntryStart and reused every time the dropdown opens.
        /// </summary>
        private readonly EventList<GenericDropdownOption> _dataFormatDataSource = new EventList<GenericDropdownOption>();
        
        protected override string ViewName => value.ip;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            // Option names are the enum descriptions, so the selection handler can map an option
            // back only while each description is unique and resolves through
            // TryGetEnumFromDescription.
            foreach (LiveStreamingDataFormat dataFormat in Enum.GetValues(typeof(LiveStreamingDataFormat)))
            {
                _dataFormatDataSource.Add(new GenericDropdownOption(dataFormat.GetDescription()));
            }
            
            dataFormatDropdownField.onDropdownOpenRequest += DataFormatDropdownField_onDropdownOpenRequest;
            dataFormatDropdownField.onDropdownOptionSelected += DataFormatDropdownField_onDropdownOptionSelected;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            dataFormatDropdownField.onDropdownOpenRequest -= DataFormatDropdownField_onDropdownOpenRequest;
            dataFormatDropdownField.onDropdownOptionSelected -= DataFormatDropdownField_onDropdownOptionSelected;
        }

        private void DataFormatDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption e)
        {
            // An option name that matches no enum description throws, and dataFormat is left
            // unchanged.
            if (!EnumExtensions.TryGetEnumFromDescription(e.Name, out LiveStreamingDataFormat liveStreamingDataFormat))
            {
                throw new InvalidCastException($"Could not cast {e.Name} to {nameof(LiveStreamingDataFormat)}");
            }
            
            value.dataFormat = liveStreamingDataFormat;
            RaiseOnValueChanged();
        }

        private void DataFormatDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // Passes the shared option list together with the current format's description each
            // time the dropdown opens.
            dataFormatDropdownField.InitializeDropdown(_dataFormatDataSource, value.dataFormat.GetDescription());
        }

        public string Ip => value.ip;
        public string Port => value.port.ToString();
        public string DataFormat => value.dataFormat.GetDescription();
        public string DataFormatDescription
        {
            get
            {
                // A format with no case here throws NotImplementedException when this text is
                // read.
                return value.dataFormat switch
                {
                    LiveStreamingDataFormat.JalvorixJSON3WithLz4 => "Jalvorix JSON v3.0 with LZ4 compression",
                    LiveStreamingDataFormat.JalvorixJSON3 => "Jalvorix JSON v3.0",
                    LiveStreamingDataFormat.VMCProtocol => "VMC Protocol",
                    LiveStreamingDataFormat.VRChat => "VRChat Protocol",
                    LiveStreamingDataFormat.JalvorixJSON4WithLz4 => "Jalvorix JSON v4.0 with LZ4 compression",
                    LiveStreamingDataFormat.JalvorixJSON4 => "Jalvorix JSON v4.0",
                    _ => throw new NotImplementedException($"{value.dataFormat.ToString()}")
                };
            }
        }
        public bool IsIncluded => value.isIncluded;
        public bool IsCustomItem => value.isCustomItem;

        public void SetIp(string ip)
        {
            value.ip = ip;
            RaiseOnValueChanged();
        }

        public void SetPort(string port)
        {
            // int.Parse throws on empty or non-numeric text such as "abc", leaving the port and
            // the change event untouched. "8080" sets 8080.
            value.port = int.Parse(port);
            RaiseOnValueChanged();
        }

        public void ToggleIsIncluded()
        {
            SetIsIncluded(!value.isIncluded);
        }

        public void SetIsIncluded(bool isIncluded)
        {
            value.isIncluded = isIncluded;
            RaiseOnValueChanged();
        }

        public void SetIsCustomItem(bool isCustomItem)
        {
            // Unlike the other setters, this raises no value change. The manager sets it when the
            // entry is created.
            value.isCustomItem = isCustomItem;
        }

        public void DeleteConnectionEntry()
        {
            onDeleteEntry?.Invoke(this, value);
        }
    }
}
