/*
 * Carries the number of cart lines after each cart update.
 */
using System;

namespace JalvorixSession.models
{
    public class CartUpdatedEventArgs : EventArgs
    {
        public int itemsCount { get; }

        public CartUpdatedEventArgs(int itemsCount)
        {
            this.itemsCount = itemsCount;
        }
    }
}
