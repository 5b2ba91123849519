// Stand-in for the analytics server (see BoardServerInterface.cs): the procedures that wait in the
// mailbox (checkpointed or frozen), and what the connected user may print.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("ProcedureContext")] public List<ProcedureContext> ProcedureContexts { get; set; } = new List<ProcedureContext>();
    }

    /// <summary>A procedure kept by the server until its user resumes or drops it.</summary>
    public class ProcedureContext
    {
        [XmlAttribute] public Guid ContextID { get; set; }
        [XmlAttribute] public string Database { get; set; }
        [XmlAttribute] public string Procedure { get; set; }
        [XmlAttribute] public bool Frozen { get; set; }
    }

    public partial class ServerMessage
    {
        /// <summary>The waiting procedure the message is about; Guid.Empty for a plain message.</summary>
        [XmlAttribute] public Guid ContextID { get; set; }
    }

    public static partial class BoardServerInterface
    {
        private static MailboxMessage ToMailboxMessage(ServerMessage m)
        {
            var context = Data.ProcedureContexts.FirstOrDefault(c => m.ContextID != Guid.Empty && c.ContextID == m.ContextID);
            MailboxMessage message = context == null ? new MailboxMessage() : context.Frozen ? (MailboxMessage)new FrozenProcedureMessage { ContextID = context.ContextID } : new CheckpointedProcedureMessage { ContextID = context.ContextID };
            message.Guid = m.Guid;
            message.Source = m.Source;
            message.Message = m.Text;
            return message;
        }

        /// <summary>Hands the checkpointed procedure of the context to the caller, which the server then forgets; null when there is none.</summary>
        public static string GetCheckpointProcedure(Guid contextId)
        {
            var context = TakeContext(contextId, false);
            return context == null ? null : context.Procedure;
        }

        public static void DeleteFrozenProcedure(Guid contextId)
        {
            TakeContext(contextId, true);
        }

        internal static ProcedureContext TakeContext(Guid contextId, bool frozen)
        {
            var user = CurrentUser;
            lock (Data.ProcedureContexts)
            {
                var context = Data.ProcedureContexts.FirstOrDefault(c => c.ContextID == contextId && c.Frozen == frozen);
                Data.ProcedureContexts.Remove(context);
                return context;
            }
        }

        /// <summary>Whether the connected user's security profile denies printing and exporting.</summary>
        public static bool IsExportAndPrintDenied()
        {
            var user = CurrentUser;
            var profile = Data.SecurityProfiles.FirstOrDefault(p => p.ProfileName == user.Profile);
            return profile != null && profile.DenyExportAndPrint;
        }
    }

    /// <summary>Runs and deletes the connected user's mailbox messages.</summary>
    public static class MessaggeHelper
    {
        /// <summary>
        /// Runs the database procedure a procedure message waits with from its first step, going to the groups its steps
        /// go to, as a task of the user that ends with it, and deletes the message. A procedure that is gone or a step that
        /// fails ends it with a BoardClientException that says the procedure stopped.
        /// </summary>
        public static void ExecuteMessage(MailboxMessage message)
        {
            var procedureMessage = message as AbstractProcedureMessage;
            if (procedureMessage == null)
                return;
            var context = BoardServerInterface.TakeContext(procedureMessage.ContextID, procedureMessage is FrozenProcedureMessage);
            DeleteMessage(message.Guid);
            if (context == null)
                return;
            var text = BoardServerInterface.GetDatabaseProcedure(context.Database, context.Procedure);
            if (text == null)
                throw new BoardClientException(string.Format("The procedure '{0}' stopped: the database no longer has it.", context.Procedure));
            var procedure = SerializationHelper.DeserializeProcedureFromString(text);
            var task = BoardServerInterface.BeginProcedureTask(procedure.Description ?? procedure.Name);
            try
            {
                var run = new Procedures.ProcedureContext(procedure, null);
                for (run.PushFirstFrom(0); !run.IsStopped && run.CallStack.Count > 0; run.Advance())
                {
                    var step = (Procedures.Action.ISimpleAction)run.CallStack.Peek();
                    run.JumpTo = null;
                    if (!step.IsDisabled)
                        step.Execute(run);
                }
            }
            catch (Exception ex)
            {
                throw new BoardClientException(string.Format("The procedure '{0}' stopped: {1}", procedure.Description, ex.Message));
            }
            finally
            {
                BoardServerInterface.EndProcedureTask(task);
            }
        }

        /// <summary>Removes the message from the connected user's mailbox.</summary>
        public static void DeleteMessage(Guid messageGuid)
        {
            string user = BoardServerInterface.Connection.UserName;
            lock (BoardServerInterface.Data.Messages)
                BoardServerInterface.Data.Messages.RemoveAll(m => m.Guid == messageGuid && string.Equals(m.To, user, StringComparison.OrdinalIgnoreCase));
        }
    }
}
