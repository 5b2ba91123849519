/*
 * Wraps one entity tree node for the discovery grid and adds an include flag that is mirrored into
 * the model's ReportEntities under the entity's name. Children are wrapped on demand, and each
 * child's flag is seeded from DetermineInclude, so a node whose merge type is lt starts out
 * excluded.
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

    public class DataDiscoveryEnt
    {
        private readonly ValetModel model;
        private bool includeInReport;

        public DataDiscoveryEnt(ValetModel model)
        {
            this.model = model;
        }

        /// <summary>The choice is kept in the model too, where Discover reads it.</summary>
        public bool IncludeInReport
        {
            get { return includeInReport; }
            set
            {
                includeInReport = value;
                // The key comes from EntityClass, so EntityClass must already be assigned when
                // this setter runs. The object initializers list EntityClass first, and
                // initializers run in written order. Setting a flag again for the same name
                // overwrites that entry.
                model.ReportEntities[EntityName] = value;
            }
        }
        public IEntityTreeItem EntityClass { private get; set; }
        public string EntityName
        {
            get
            {
                if (EntityClass == null)
                {
                    return string.Empty;
                }
                return EntityClass.EntityName;
            }
        }
        /// <summary>
        /// Child Collection
        /// </summary>
        public List<DataDiscoveryEnt> Children
        {
            get
            {
                if(EntityClass != null && EntityClass.Children != null)
                {
                // Each read builds fresh wrappers, and through the setter it writes every child's
                // default flag back into ReportEntities, replacing any choice already stored for
                // those names.
                return EntityClass.Children.Select(entcl => new DataDiscoveryEnt(model) 
                { EntityClass = entcl, IncludeInReport = DataDiscoveryViewModel.DetermineInclude((BoardClientLibrary.Valet.EntityTreeItem)entcl)}).ToList();
                }

                return null;
            }
        }

        public MergeTypeEnum MergeType
        {
            get
            {
                if(EntityClass == null)
                {
                    // With no entity the node reports lt, which DetermineInclude treats as
                    // excluded.
                    return MergeTypeEnum.lt;
                }

                return ((EntityTreeItem)this.EntityClass).MergeType;
            }
        }
    }
}
