/*
 * Three mutable holder classes form a tree: a ParameterSection holds ParameterGroups, and each
 * group holds ParameterItems plus a list of ExcelCellInfo. Each list is created with its owner,
 * and the getters hand out that live instance, so callers fill the tree by adding to the returned
 * lists. No member validates anything: strings start null, the flag starts false, and setters
 * store whatever they are given.
 */
using System.Collections.Generic;

namespace ExportModels
{
    /// <summary>
    /// One parameter's text fields and a selection flag, each kept exactly as set, including null
    /// or empty strings.
    /// </summary>
    internal sealed class ParameterItem
    {
        private string name;

        private string description;

        private string value;

        private string unit;

        private string comment;

        private string address;

        private string link;

        private string reference;

        private bool isUserSelected;

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string Unit
        {
            get
            {
                return this.unit;
            }
            set
            {
                this.unit = value;
            }
        }

        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
            }
        }

        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }

        /// <summary>
        /// Link is read and written only through GetLink and SetLink, not through a property like
        /// the other fields.
        /// </summary>
        public string GetLink()
        {
            return this.link;
        }

        public void SetLink(string value)
        {
            this.link = value;
        }

        /// <summary>
        /// Ref is backed by the field named reference.
        /// </summary>
        public string Ref
        {
            get
            {
                return this.reference;
            }
            set
            {
                this.reference = value;
            }
        }

        public bool IsUserSelected
        {
            get
            {
                return this.isUserSelected;
            }
            set
            {
                this.isUserSelected = value;
            }
        }
    }

    /// <summary>
    /// A titled group of items together with its own ExcelCellInfo list; the title stays null until
    /// SetTitle is called.
    /// </summary>
    internal sealed class ParameterGroup
    {
        private string title;

        /// <summary>
        /// Readonly fixes only which list instance the group owns; its contents stay open to change
        /// through GetItems.
        /// </summary>
        private readonly List<ParameterItem> items = new List<ParameterItem>();

        private readonly List<ExcelCellInfo> links = new List<ExcelCellInfo>();

        public string GetTitle()
        {
            return this.title;
        }

        public void SetTitle(string value)
        {
            this.title = value;
        }

        /// <summary>
        /// Returns the group's own list, not a copy, so adding or removing through the result
        /// changes the group.
        /// </summary>
        public List<ParameterItem> GetItems()
        {
            return this.items;
        }

        /// <summary>
        /// Also the live list, so entries added by a caller stay with this group.
        /// </summary>
        public List<ExcelCellInfo> GetLinks()
        {
            return this.links;
        }
    }

    internal sealed class ParameterSection
    {
        private string title;

        private readonly List<ParameterGroup> groups = new List<ParameterGroup>();

        public string GetTitle()
        {
            return this.title;
        }

        public void SetTitle(string value)
        {
            this.title = value;
        }

        /// <summary>
        /// Returns the live list, so groups added through it belong to this section.
        /// </summary>
        public List<ParameterGroup> GetGroups()
        {
            return this.groups;
        }
    }
}
