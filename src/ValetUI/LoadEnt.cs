/*
 * Wraps one entity tree node for the load view and exposes its name, merge type and wrapped
 * children. Unlike the discovery wrapper it holds no model and no include flag. Every getter reads
 * EntityClass directly, so it must be set before any property is read.
 */
namespace ValetUI
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight;

    using GalaSoft.MvvmLight.Command;
    using BoardClientLibrary.Valet;
    using BoardSharedStructures;

    public class LoadEnt
    {
        public IEntityTreeItem EntityClass { get; set; }
        public string EntityName
        {
            get
            {
                return EntityClass.EntityName;
            }
        }
        /// <summary>
        /// Child Collection
        /// </summary>
        public List<LoadEnt> Children
        {
            get
            {
                if (EntityClass.Children != null)
                {
                    // A fresh list of wrappers is built on each read, and null is returned when
                    // the node has no children.
                    return EntityClass.Children.Select(entcl => new LoadEnt() { EntityClass = entcl }).ToList();
                }

                return null;
            }
        }

        public MergeTypeEnum MergeType
        {
            get
            {
                // The cast requires the node to be an EntityTreeItem.
                return ((EntityTreeItem)this.EntityClass).MergeType;
            }
        }
    }
}
