// Stand-in for the analytics server's interface (see BoardServerInterface.cs): the parameters of the DB
// Manager's entity and member calls.
using System.Collections.Generic;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardServerInterface.ServerActions
{
    /// <summary>The changes to the entities of a database the entities tab saves.</summary>
    public class EntitiesManagementParams
    {
        public int EntitiesCutOff { get; set; }
        public bool EntitiesBooster { get; set; }
        public Dictionary<CoreEntity, DBActionEnum> EntitiesChanged { get; set; } = new Dictionary<CoreEntity, DBActionEnum>();
        /// <summary>The entity groups; null to keep them.</summary>
        public List<DB_Group> GroupList { get; set; }
    }
}

namespace BoardServerInterface.ServerActions.Workspace
{
    /// <summary>The changes to the members of an entity.</summary>
    public class ElementsManagementParams
    {
        public int EntityIdx { get; set; }
        public List<TypedPair<Element, DBActionEnum>> ElementsChanges { get; set; }
    }

    /// <summary>A pending change to a member of an entity.</summary>
    public abstract class Operation
    {
        protected Operation(Element element, DBActionEnum action)
        {
            Element = element;
            Action = action;
        }

        public Element Element { get; private set; }
        public DBActionEnum Action { get; private set; }
    }

    public class AddElementOperation : Operation
    {
        public AddElementOperation(Element element) : base(element, DBActionEnum.Add) { }

        public override string ToString()
        {
            return string.Format("Add {0} {1}", Element.Code, Element.Description);
        }
    }

    public class RemoveElementOperation : Operation
    {
        public RemoveElementOperation(Element element) : base(element, DBActionEnum.Delete) { }

        public override string ToString()
        {
            return string.Format("Remove {0} {1}", Element.Code, Element.Description);
        }
    }

    public class EditElementOperation : Operation
    {
        public EditElementOperation(Element element, string oldCode, string oldDescription) : base(element, DBActionEnum.Edit)
        {
            OldCode = oldCode;
            OldDescription = oldDescription;
        }

        public string OldCode { get; private set; }
        public string OldDescription { get; private set; }

        public override string ToString()
        {
            return string.Format("Change {0} {1} to {2} {3}", OldCode, OldDescription, Element.Code, Element.Description);
        }
    }
}
