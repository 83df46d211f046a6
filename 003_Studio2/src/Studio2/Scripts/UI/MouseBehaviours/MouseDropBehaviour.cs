/*
 * Relays each drop onto this object to the _onDrop UnityEvent, passing the pointer data along.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI.MouseBehaviours
{
	public class MouseDropBehaviour : MonoBehaviour, IDropHandler
	{
		public          MouseEvent _onDrop = null;

		public void OnDrop(PointerEventData eventData)
		{
			_onDrop.Invoke(eventData);
		}
	}
}
