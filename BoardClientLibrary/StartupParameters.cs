namespace BoardClientLibrary
{
    /// <summary>What the client was started with.</summary>
    public class StartupParameters
    {
        /// <summary>The command line as given.</summary>
        public string[] OriginalArgs { get; set; }

        /// <summary>The updater that started the client ("/updaterpath PATH"); null when started directly.</summary>
        public string UpdaterPath { get; set; }

        /// <summary>Whether the client runs without asking the user anything.</summary>
        public bool Unattended { get; set; }

        /// <summary>Reads "/updaterpath PATH" and "/unattended".</summary>
        public static StartupParameters Parse(string[] args)
        {
            var parameters = new StartupParameters { OriginalArgs = args };
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "/updaterpath" && i + 1 < args.Length)
                    parameters.UpdaterPath = args[++i];
                else if (args[i] == "/unattended")
                    parameters.Unattended = true;
            }
            return parameters;
        }
    }
}
