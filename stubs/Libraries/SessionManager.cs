// Stand-in for the outside libraries torneTec.SessionManagerInterfaces and torneTec.SessionManager:
// the machine's installation manager. It reads the installation sets registered on this machine
// from the settings file that the environment variable TORNETEC_INSTALLATION_SETS names, one
// "GUID=root directory" a line; no file, or no line, means no set is registered.
using System;
using System.Collections.Generic;
using System.IO;
using torneTec.SessionManagerInterfaces;

namespace torneTec.SessionManagerInterfaces
{
    public interface IInstallationSet
    {
        string GUID { get; }
        string RootDirectory { get; }
    }

    public interface ISessionManager
    {
        void Initialize();
        IEnumerable<IInstallationSet> InstallationSets { get; }
    }
}

namespace torneTec.SessionManager
{
    public class InstallationSet : IInstallationSet
    {
        public string GUID { get; set; }
        public string RootDirectory { get; set; }
    }

    public class InstallationSetServer : ISessionManager
    {
        public const string SettingsVariable = "TORNETEC_INSTALLATION_SETS";

        private readonly List<IInstallationSet> installationSets = new List<IInstallationSet>();

        public IEnumerable<IInstallationSet> InstallationSets
        {
            get { return installationSets; }
        }

        public void Initialize()
        {
            installationSets.Clear();
            string settingsFile = Environment.GetEnvironmentVariable(SettingsVariable);
            if (String.IsNullOrEmpty(settingsFile) || !File.Exists(settingsFile))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(settingsFile))
            {
                string[] parts = line.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                {
                    installationSets.Add(new InstallationSet { GUID = parts[0].Trim(), RootDirectory = parts[1].Trim() });
                }
            }
        }
    }
}
