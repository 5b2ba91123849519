using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BoardBaseClasses;
using BoardServerInterface.ServerActions;
using BoardServerInterface.ServerActions.Workspace;
using BoardSharedStructures;
using BoardUtilities;
using Server = BoardServerInterface.BoardServerInterface;

namespace BoardClientLibrary
{
    /// <summary>A change to a member waiting to be sent to the server.</summary>
    /// <summary>The rules a member's code and description follow.</summary>
    public static class CheckElement
    {
        /// <summary>A code is not empty, has no spaces around it and fits the entity's code width.</summary>
        public static bool CodeIsValid(string code, Entity entity)
        {
            return !string.IsNullOrWhiteSpace(code) && code.Trim() == code && code.Length <= entity.CoreEntity.CodeWidth;
        }

        /// <summary>A description (none is allowed) fits the entity's description width.</summary>
        public static bool DescriptionIsValid(string description, Entity entity)
        {
            return description == null || description.Length <= entity.CoreEntity.DescWidth;
        }

        /// <summary>
        /// Whether another member has the code: among the members given (and the pending changes), or, when none are
        /// given, on the server.
        /// </summary>
        public static bool CodeExists(Element element, Entity entity, string databaseName, string code, IList<Element> elements, ObservableCollection<Operation> pendingChanges)
        {
            var others = elements != null && elements.Count > 0
                ? elements
                : Server.RetrieveElements(databaseName, new RetrieveElementsParams(entity.Idx, null, 0, 0, code, SearchOption.EntireWord), null).Elements;
            var removed = pendingChanges == null ? new List<int>() : pendingChanges.OfType<RemoveElementOperation>().Select(o => o.Element.Idx).ToList();
            return others.Any(e => e.Code == code && e.Idx != element.Idx && !removed.Contains(e.Idx))
                || (pendingChanges != null && pendingChanges.Any(o => o.Action != DBActionEnum.Delete && o.Element.Code == code && o.Element != element));
        }
    }

    public static partial class BoardClientUtils
    {
        /// <summary>The entities right above the entity (its parents).</summary>
        public static List<Entity> FindDirectRelations(Entity entity)
        {
            var dd = BoardContext.Current.DataDictionaryOf(entity);
            return entity.MoreAggregate.Select(dd.GetEntity).ToList();
        }
    }

    public partial class BoardServerService
    {
        public GenericSerializableHashtable<int, int> RelationsMoreAggregateGetIdxs(string databaseName, int entityIdx, int elementIdx)
        {
            return Server.RelationsMoreAggregateGetIdxs(databaseName, entityIdx, elementIdx);
        }
    }
}

namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        /// <summary>The structure (of those read) the entity belongs to.</summary>
        public DataDictionary DataDictionaryOf(Entity entity)
        {
            lock (Cache)
                return Cache.Values.OfType<DataDictionary>().First(dd => dd.Entities.Values.Contains(entity));
        }
    }
}
