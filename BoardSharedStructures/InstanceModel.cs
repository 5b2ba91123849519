/*
 * Describes a server instance and decides, by comparing its optional maintenance start and end
 * with the local clock, whether maintenance lies ahead or is under way, with a message for each
 * case.
 */
using System;

namespace BoardSharedStructures
{
    /// <summary>A cloud instance of the server that a user can pick, with its maintenance window.</summary>
    public class InstanceModel
    {
        public string Name { get; set; }

        /// <summary>The engine's address, "host:port".</summary>
        public string BEngUrl { get; set; }

        public DateTime? MaintenanceStart { get; set; }

        public DateTime? MaintenanceEnd { get; set; }

        public bool MaintenanceScheduledInFuture()
        {
            // False when no start is set.
            return MaintenanceStart.HasValue && MaintenanceStart.Value > DateTime.Now;
        }

        public bool IsInMaintenancePhase()
        {
            // Under way from the start until the end, or from the start on when there is no end:
            // start 10:00, end 12:00 and now 11:00 gives true; now 12:00 gives false.
            return MaintenanceStart.HasValue && MaintenanceStart.Value <= DateTime.Now && (!MaintenanceEnd.HasValue || DateTime.Now < MaintenanceEnd.Value);
        }

        public string MaintenanceScheduledInFutureMessage()
        {
            // An unset start or end prints as empty text.
            return string.Format("Maintenance of '{0}' is scheduled from {1} to {2}.", Name, MaintenanceStart, MaintenanceEnd);
        }

        public string IsInMaintenancePhaseMessage()
        {
            return string.Format("'{0}' is in maintenance until {1}: please connect later.", Name, MaintenanceEnd);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
