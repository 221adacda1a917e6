/*
 * Holds the AI assistant's process-wide settings in one lazily created instance, whose
 * construction also tries to start an external license checker. Every setter and add method calls
 * EnsureNotLocked first, so after Lock the settings stay frozen until Unlock clears the flag. The
 * explicit interface members cast the contract enums to and from the local ones, and turn tool and
 * agent descriptors into WelvidexAITool and WelvidexAgent objects before storing them.
 * Orchestration counts as enabled as soon as one agent is stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Welvidex.AIAssistant.Contracts;

namespace Welvidex.AIAssistant.Core.API
{
    public sealed class WelvidexAIConfig : IAIAssistantConfig
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so the constructor, and with it RegisterProduct,
        /// runs at most once even under concurrent first access; if the constructor throws, that
        /// exception is cached and rethrown on every later access to Instance.
        /// </summary>
        private static readonly Lazy<WelvidexAIConfig> _instance = new Lazy<WelvidexAIConfig>(() => new WelvidexAIConfig());

        public static WelvidexAIConfig Instance => _instance.Value;

        // General settings
        private ApplicationType _applicationType = ApplicationType.kNotSet;
        private LanguageCodes _languageCode = LanguageCodes.ENG_INT;
        private readonly List<WelvidexAgent> _agents = new List<WelvidexAgent>();
        /// <summary>
        /// Set by Lock and cleared by Unlock; only EnsureNotLocked reads it, so getters keep
        /// working while locked.
        /// </summary>
        private bool _isLocked = false;
        private bool _toolsVerbose = false;
        private bool _costsDebug = false;
        private bool _logging = false;
        private List<WelvidexAITool> _tools = new List<WelvidexAITool>();
        private string _skillsPath = null;
        private string _featureName = null;
        private string _licenseApplicationName = null;

        /// <summary>
        /// Set only after the checker process has been started, so a failed or skipped start leaves
        /// it false.
        /// </summary>
        private bool bCheckRegistered = false;

        // Public properties
        public ApplicationType ApplicationType
        {
            get => _applicationType;
            set { EnsureNotLocked(); _applicationType = value; }
        }

        public LanguageCodes LanguageCode
        {
            get => _languageCode;
            set { EnsureNotLocked(); _languageCode = value; }
        }

        public bool ToolsVerbose
        {
            get => _toolsVerbose;
            set { EnsureNotLocked(); _toolsVerbose = value; }
        }

        public bool CostsDebug
        {
            get => _costsDebug;
            set { EnsureNotLocked(); _costsDebug = value; }
        }

        public bool Logging
        {
            get => _logging;
            set { EnsureNotLocked(); _logging = value; }
        }

        public string SkillsPath
        {
            get => _skillsPath;
            set { EnsureNotLocked(); _skillsPath = value; }
        }

        /// <summary>
        /// Application name used for licensing
        /// </summary>
        public string LicenseApplicationName
        {
            get => _licenseApplicationName;
            set { EnsureNotLocked(); _licenseApplicationName = value; }
        }

        /// <summary>
        /// Feature name used for licensing
        /// </summary>
        public string FeatureName
        {
            get => _featureName;
            set { EnsureNotLocked(); _featureName = value; }
        }

        /// <summary>
        /// Agents can only enter this list through the explicit IAIAssistantConfig.AddAgent,
        /// because the class's own AddAgent is private.
        /// </summary>
        public IReadOnlyList<WelvidexAgent> Agents => _agents;

        public IReadOnlyList<WelvidexAITool> Tools => _tools;

        /// <summary>
        /// With zero agents this is false; a single added agent makes it true.
        /// </summary>
        public bool IsOrchestrationEnabled => _agents.Count > 0;

        /// <summary>
        /// Singleton private constructor
        /// </summary>
        private WelvidexAIConfig()
        {
            // Set defaults
            _skillsPath = string.Empty;

            // Register the product for licensing
            RegisterProduct();
        }

        /// <summary>
        /// These are standalone tools, kept apart from the tools owned by each agent; duplicates
        /// are not detected.
        /// </summary>
        public void AddTool(WelvidexAITool tool)
        {
            EnsureNotLocked();
            if (tool == null)
            {
                throw new ArgumentNullException(nameof(tool));
            }
            _tools.Add(tool);
        }

        /// <summary>
        /// Each element goes through AddTool, so a null element throws only after the earlier
        /// elements have already been added.
        /// </summary>
        public void AddTools(IEnumerable<WelvidexAITool> tools)
        {
            EnsureNotLocked();
            if (tools == null)
            {
                throw new ArgumentNullException(nameof(tools));
            }
            foreach (var tool in tools)
            {
                AddTool(tool);
            }
        }

        private void AddAgent(WelvidexAgent agent)
        {
            EnsureNotLocked();
            if (agent == null)
            {
                throw new ArgumentNullException(nameof(agent));
            }
            _agents.Add(agent);
        }

        private void ClearAgents()
        {
            EnsureNotLocked();
            _agents.Clear();
        }

        /// <summary>
        /// Reset all configuration to defaults
        /// </summary>
        private void Reset()
        {
            // Agents are cleared, but _tools, _featureName and _licenseApplicationName keep their
            // values, and _skillsPath becomes null rather than the empty string the constructor
            // sets.
            _applicationType = ApplicationType.kNotSet;
            _languageCode = LanguageCodes.ENG_INT;
            _toolsVerbose = false;
            _costsDebug = false;
            _logging = false;
            _skillsPath = null;
            _agents.Clear();
            _isLocked = false;
        }

        /// <summary>
        /// Lock the configuration to prevent further changes
        /// </summary>
        public void Lock()
        {
            _isLocked = true;
        }

        /// <summary>
        /// Check licensing data
        /// </summary>
        /// <remarks>
        /// Launches the licensing system to check if the product is licensed
        /// </remarks>
        private void RegisterProduct()
        {
            if (bCheckRegistered)
                return;

            string commonProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string sCheckRegistration = Path.Combine(commonProgramFiles, "Welvidex Shared", "LicensingSystem", "LicenseChecker", "AIAssistantLicenseChecker.exe");
            string sLicensingDll = Path.Combine(commonProgramFiles, "Welvidex Shared", "LicensingSystem", "BCDD_LicensingSystem.dll");

            // If the checker executable is absent, the method returns silently without setting the
            // flag.
            if (!File.Exists(sCheckRegistration))
               return;

            string sVersionMajor, sVersionMinor, sVersionBuildNumber, sVersionRevision;
            // When the licensing DLL is absent, every part comes back as "0", so the version
            // passed on becomes "0.0.0".
            GetDllVersion(sLicensingDll, out sVersionMajor, out sVersionMinor, out sVersionBuildNumber, out sVersionRevision);

            string sVersion = $"{sVersionMajor}.{sVersionMinor}.{sVersionBuildNumber}";
            string sArguments = string.Format("{0} \"{1}\"", sVersion, sLicensingDll);

            ProcessStartInfo sStartInfo = new ProcessStartInfo(sCheckRegistration, sArguments);
            sStartInfo.CreateNoWindow = true;
            sStartInfo.UseShellExecute = false;
            // The process is not waited on and its outcome is not read, so construction continues
            // at once; an exception from Process.Start leaves the flag false and propagates out of
            // the constructor.
            Process.Start(sStartInfo);

            bCheckRegistered = true;
        }

        private static void GetDllVersion(string dllPath, out string major, out string minor, out string buildNumber, out string revision)
        {
            if (!File.Exists(dllPath))
            {
                major = minor = buildNumber = revision = "0";
                return;
            }
            // The four parts come from the file's version resource as integers, so they are
            // converted to strings here.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(dllPath);
            major = versionInfo.FileMajorPart.ToString();
            minor = versionInfo.FileMinorPart.ToString();
            buildNumber = versionInfo.FileBuildPart.ToString();
            revision = versionInfo.FilePrivatePart.ToString();
        }


        /// <summary>
        /// Unlock the configuration for modifications
        /// </summary>
        public void Unlock()
        {
            _isLocked = false;
        }

        private void EnsureNotLocked()
        {
            // Thrown from every mutating member, so a locked configuration fails loudly instead of
            // ignoring the change.
            if (_isLocked)
            {
                throw new InvalidOperationException("Cannot modify configuration bacause it has been locked. Create a new instance of WelvidexAIConfig to modify values.");
            }
        }

        /// <summary>
        /// The casts keep the underlying numeric value, so they rely on the contract enums and the
        /// local enums numbering their members the same way.
        /// </summary>
        Contracts.ApplicationType IAIAssistantConfig.ApplicationType 
        { 
            get => (Contracts.ApplicationType)_applicationType; 
            set { EnsureNotLocked(); _applicationType = (ApplicationType)value; } 
        }

        Contracts.LanguageCodes IAIAssistantConfig.LanguageCode 
        { 
            get => (Contracts.LanguageCodes)_languageCode; 
            set { EnsureNotLocked(); _languageCode = (LanguageCodes)value; } 
        }

        bool IAIAssistantConfig.ToolsVerbose 
        { 
            get => _toolsVerbose; 
            set { EnsureNotLocked(); _toolsVerbose = value; } 
        }        

        bool IAIAssistantConfig.Logging 
        { 
            get => _logging; 
            set { EnsureNotLocked(); _logging = value; } 
        }

        bool IAIAssistantConfig.CostsDebug 
        { 
            get => _costsDebug; 
            set { EnsureNotLocked(); _costsDebug = value; } 
        }        

        string IAIAssistantConfig.SkillsPath 
        { 
            get => _skillsPath; 
            set { EnsureNotLocked(); _skillsPath = value; } 
        }
        string IAIAssistantConfig.LicenseApplicationName
        {
            get => _licenseApplicationName;
            set { EnsureNotLocked(); _licenseApplicationName = value; }
        }
        string IAIAssistantConfig.FeatureName
        {
            get => _featureName;
            set { EnsureNotLocked(); _featureName = value; }
        }
        /// <summary>
        /// A null descriptor fails with NullReferenceException when its members are read, before
        /// AddTool's own null check is reached.
        /// </summary>
        void IAIAssistantConfig.AddTool(IAgentToolDescriptor tool) => AddTool(new WelvidexAITool(tool.Method, tool.Name, tool.Description));

        void IAIAssistantConfig.AddAgent(IAgentDescriptor agent)
        {
            // ToList builds a new list, which the agent constructor stores as its own, so later
            // AddTool calls on that agent append to this copy and not to the descriptor's
            // collection.
            var tools = agent.Tools.Select(t => new WelvidexAITool(t.Method, t.Name, t.Description)).ToList();
            // Routing through the private AddAgent applies the lock check; the agent constructor
            // accepts a null name but throws ArgumentNullException for null instructions.
            AddAgent(new WelvidexAgent(agent.Name, agent.Instructions, tools));
        }
    }
}
