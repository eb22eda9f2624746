/*
 * Holds three string lists of added, updated and deleted items. The constructor fills each list by
 * copying the caller's list, so later changes to the caller's lists do not reach this object.
 * Clear empties all three lists in place.
 */
using System.Collections.Generic;

namespace SOLRETOR.Data
{
    public class ChangedSynchronizationItems
    {
        public List<string> AddedItemsList
        {
            get;
            set;
        }

        public List<string> UpdatedItemsList
        {
            get;
            set;
        }

        public List<string> DeletedItemsList
        {
            get;
            set;
        }

        public ChangedSynchronizationItems(List<string> added, List<string> updated, List<string> deleted)
        {
            this.AddedItemsList = new List<string>();
            this.UpdatedItemsList = new List<string>();
            this.DeletedItemsList = new List<string>();

            // Copies keep order and duplicates; a null argument makes the foreach in Clone throw a
            // NullReferenceException.
            Clone(AddedItemsList, added);
            Clone(UpdatedItemsList, updated);
            Clone(DeletedItemsList, deleted);
        }

        public void Clear()
        {
            AddedItemsList.Clear();
            UpdatedItemsList.Clear();
            DeletedItemsList.Clear();
        }

        private void Clone(List<string> target, List<string> source)
        {
            foreach (var item in source)
            {
                target.Add(item);
            }
        }
    }
}
