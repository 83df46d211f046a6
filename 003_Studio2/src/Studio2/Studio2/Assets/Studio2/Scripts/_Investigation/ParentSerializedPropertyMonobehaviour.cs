/*
 * Provides two debug actions from the inspector's context menu, each of which changes Name and
 * raises value-changed notifications. UpdateName bumps the counter and raises twice.
 * UpdateSameName keeps the counter and raises once. Both set the async debugging flag before
 * raising.
 */
using UnityEngine;

namespace Studio2.Scripts._Investigation
{
    public class ParentSerializedPropertyMonobehaviour: SerializedPropertyBase
    {
        private int counter = 0;
        public string Name;


        [ContextMenu("Update Name")]
        public void UpdateName()
        {
            AsyncThread.ForceRunOnSameThreadForDebugging = true;
            counter++;
            Name =$"new Name {counter}";
            // Two notifications in a row follow a single change of Name.
            Update1();
            Update2();
        }
        
        [ContextMenu("Update Same Name")]
        public void UpdateSameName()
        {
            AsyncThread.ForceRunOnSameThreadForDebugging = true;
            // The counter is not incremented, so Name matches the last UpdateName result, or "new
            // Name 0" if UpdateName has not run yet.
            Name =$"new Name {counter}";
            Update1();
        }

        private void Update1()
        {
            RaiseOnValueChanged();
        }

        private void Update2()
        {
            RaiseOnValueChanged();
        }
    }
}
