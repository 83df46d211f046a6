using System;
using Entities.Helper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI.Tags
{
	/// <summary>
	/// This instance object allows user to style a tags or literacy of text as a button style.
	/// It provides utility functions to support tags specific functions
	/// </summary>
	public class GenericTagEntry : DataViewEntryWithProperty<string>
	{
		/// <summary>
		/// Fires an to listen an event when tag clicked
		/// </summary>
		public event EventHandler<string> onTagClicked;

		/// <inheritdoc cref="DataViewEntryWithProperty{T}.ViewName"/>
		protected override string ViewName { get => value; }


		/// <summary>
		/// Function bind the onClick to emit an event
		/// </summary>
		public void OnClick()
		{
			onTagClicked?.Invoke(this, value);
		}

		/// <summary>
		/// Tag property to be call used to call a tag title case handler
		/// </summary>
		public string Tag => StringUtils.CapitalizationCase(value);
	}
}
