using System;
using System.Linq;
using Assets.Studio2.Scripts.Models.Sources;
using Entities.Abstractions.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown
{
    /// <summary>
    /// A dropdown field. A click on it asks its owner for the options (<see cref="onDropdownOpenRequest"/>); the owner
    /// answers with <see cref="InitializeDropdown(EventList{GenericDropdownOption},string,string)"/>, which opens the list.
    /// Picking an option closes the list, shows the option and raises <see cref="onDropdownOptionSelected"/>;
    /// the owner decides what a locked option does.
    /// </summary>
    public class GenericDropdownField : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TMP_Text selectedOptionText;

        public event EventHandler onDropdownOpenRequest;
        public event EventHandler<GenericDropdownOption> onDropdownOptionSelected;

        public EventList<GenericDropdownOption> Options { get; private set; } = new EventList<GenericDropdownOption>();
        public GenericDropdownOption SelectedOption { get; private set; }
        public bool IsOpen { get; private set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsOpen)
            {
                CloseDropdown();
                return;
            }
            RequestOpenDropdown();
        }

        public void RequestOpenDropdown()
        {
            onDropdownOpenRequest?.Invoke(this, EventArgs.Empty);
        }

        public void InitializeDropdown(EventList<GenericDropdownOption> options, string selectedOptionName, string emptyText = null)
        {
            InitializeDropdown(options, options?.FirstOrDefault(x => x.Name == selectedOptionName), emptyText);
        }

        public void InitializeDropdown(EventList<GenericDropdownOption> options, GenericDropdownOption selectedOption, string emptyText)
        {
            Options = options ?? new EventList<GenericDropdownOption>();
            SelectedOption = Options.FirstOrDefault(x => x.IsSameOption(selectedOption));
            IsOpen = true;
            ShowText(Options.Count == 0 ? emptyText : SelectedOption?.Name);
        }

        /// <summary>The user picks an option of the open list.</summary>
        public void SelectOption(GenericDropdownOption option)
        {
            if (!IsOpen || !Options.Contains(option))
            {
                return;
            }
            IsOpen = false;
            if (!option.IsLocked)
            {
                SelectedOption = option;
                ShowText(option.Name);
            }
            onDropdownOptionSelected?.Invoke(this, option);
        }

        public void CloseDropdown()
        {
            IsOpen = false;
        }

        private void ShowText(string text)
        {
            if (selectedOptionText != null && text != null)
            {
                selectedOptionText.text = text;
            }
        }
    }
}
