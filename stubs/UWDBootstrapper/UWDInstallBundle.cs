// Stand-in for the bootstrapper framework's install bundle model (BootstrapperUX.Models): it takes its
// services from the context, loads Setup.xml from the bundle folder through the bundle settings and
// holds the result and a small string table.
using System;
using System.Collections.Generic;
using System.IO;
using CommonUtils.OsDebugLog;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsSystem;
using UWDBootstrapper_Common;

namespace BootstrapperUX.Models
{
    public class UWDInstallBundleContext : UWDBootstrapperContext, IUWDInstallBundleContext
    {
        public object InteractionService { get; set; }
    }

    public class BundlePaths
    {
        public string StartupPath { get; set; }
    }

    public class UWDInstallBundle : IUWDInstallBundle
    {
        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>()
        {
            { "IDS_SETUP_XML_MISSING_SETUP_FLAGS", "Setup.xml has no SetupFlags." },
            { "IDS_SETUP_XML_MISSING_INFO", "Setup.xml is missing required information: {MissingInformation}" },
            { "Error_1603", "A fatal error occurred during installation." },
            { "Error_1625", "This installation is forbidden by system policy." }
        };

        private bool m_settingsLoaded;

        public Logger Logger { get; set; }
        public IEngineWrapper EngineWrapper { get; set; }
        public Win32ApiWrapper Win32ApiWrapper { get; set; }
        public XmlDocumentWrapperProvider XmlDocumentWrapperProvider { get; set; }
        public UWDBundleSettings BundleSettings { get; set; }
        public BundlePaths BundlePaths { get; } = new BundlePaths();
        public bool IsInstalled { get; set; }
        public bool FCode { get; set; }
        public ReturnCode ReturnCode { get; set; }
        public string ResultMessage { get; set; }
        public InstallBundleResult Result { get; set; }

        public virtual void Init(IUWDInstallBundleContext uwdInstallBundleContext)
        {
            UWDInstallBundleContext context = (UWDInstallBundleContext)uwdInstallBundleContext;
            Logger = context.Logger;
            EngineWrapper = context.EngineWrapper;
            Win32ApiWrapper = context.Win32ApiWrapper;
            XmlDocumentWrapperProvider = context.XmlDocumentWrapperProvider;
            BundlePaths.StartupPath = EngineWrapper.GetStringVariable("WixBundleOriginalSourceFolder");
            InitBundleSettings();
            m_settingsLoaded = BundleSettings.Load(Path.Combine(BundlePaths.StartupPath, "Setup.xml"));
        }

        protected virtual void InitBundleSettings()
        {
            BundleSettings = new UWDBundleSettings(this);
        }

        public virtual bool EvaluateLaunchConditions()
        {
            if (!m_settingsLoaded)
            {
                ReturnCode = ReturnCode.InstallFailure;
                Result = InstallBundleResult.Error;
            }

            return m_settingsLoaded;
        }

        public string GetLocalizedString(string id)
        {
            return GetLocalizedString(id, new Dictionary<string, string>());
        }

        public string GetLocalizedString(string id, Dictionary<string, string> parameters)
        {
            string text;
            if (!s_strings.TryGetValue(id, out text))
            {
                return id;
            }

            foreach (var parameter in parameters)
            {
                text = text.Replace("{" + parameter.Key + "}", parameter.Value);
            }

            return text;
        }
    }

    public class UWDBundleSettings
    {
        protected UWDInstallBundle m_model;

        public UWDBundleSettings(UWDInstallBundle model)
        {
            m_model = model;
        }

        public bool Load(string path)
        {
            IXmlDocumentWrapper xmlDocWrapper;
            try
            {
                xmlDocWrapper = m_model.XmlDocumentWrapperProvider.Load(path);
            }
            catch (Exception e)
            {
                m_model.ResultMessage = e.Message;
                m_model.Logger.Log(LogLevel.Error, e);
                return false;
            }

            return ParseSetupFlags(xmlDocWrapper) && ValidateSetupFlags();
        }

        protected virtual bool ParseSetupFlags(IXmlDocumentWrapper xmlDocWrapper)
        {
            return true;
        }

        protected virtual bool ValidateSetupFlags()
        {
            return true;
        }
    }
}
