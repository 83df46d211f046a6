/*
 * Relays pointer enter and exit on this object to two inspector-set UnityEvents, and declares
 * MouseEvent, the serializable UnityEvent of BaseEventData that both events use.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI.MouseBehaviours
{
	/// <summary>
	/// A script to get Mouse Events emitted from MouseHover
	/// </summary>
	public class MouseHoverBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		
		[SerializeField] private MouseEvent onPointerEnter = null;
		[SerializeField] private MouseEvent onPointerExit = null;

		/// <inheritdoc cref="IPointerEnterHandler.OnPointerEnter"/>
		public void OnPointerEnter(PointerEventData eventData)
		{
			onPointerEnter?.Invoke(eventData);
		}

		/// <inheritdoc cref="IPointerExitHandler.OnPointerExit"/>
		public void OnPointerExit(PointerEventData eventData)
		{
			// Exit events whose fullyExited is false are dropped, so onPointerExit fires only once
			// the pointer has fully left.
			if(!eventData.fullyExited) return;
			onPointerExit?.Invoke((eventData));
		}
	}
	
	[System.Serializable]
	public class MouseEvent : UnityEngine.Events.UnityEvent<BaseEventData> {

	}
}
