/*
 * Describes an outliner folder: a fixed id, identifier and category, a renamable name that raises
 * an event only on real changes, and a mutable list of the guids it contains.
 */
using System;
using System.Collections.Generic;
using EntityTypes.Folders;
using GarmeDor.models.ValueObjects;

namespace Entities
{
    /// <summary>A folder of the scene outliner; it holds scene elements (clips) by guid.</summary>
    public class StudioFolder
    {
        private string _name;

        public StudioFolder(string name, string identifier, FolderId folderId, FolderCategory category)
        {
            _name = name;
            this.identifier = identifier;
            this.folderId = folderId;
            this.category = category;
        }

        public FolderId folderId { get; }

        /// <summary>The name-derived identifier the folder was created with.</summary>
        public string identifier { get; }

        public FolderCategory category { get; }

        public List<Guid> folderContents { get; } = new List<Guid>();

        public event EventHandler<string> onFolderNameChanged;

        public string name
        {
            get => _name;
            set
            {
                // Setting the same name again raises nothing, so handlers only see real renames.
                if (_name == value)
                    return;

                _name = value;
                onFolderNameChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Counts guids only, whether or not they still match existing elements.
        /// </summary>
        public bool IsPopulated() => folderContents.Count > 0;
    }
}
