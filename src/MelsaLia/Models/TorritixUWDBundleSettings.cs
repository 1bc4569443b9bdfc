/*
 * Bundle settings that add a required PreInstallHookDLL entry on top of the base setup-flag
 * parsing and validation. ParseSetupFlags lets the base parse first, then reads the hook name from
 * UWDInstallerSettings/SetupFlags. ValidateSetupFlags runs after base validation and rejects an
 * empty value with a localized missing-information message. Both record the failure in the model's
 * ResultMessage and log it.
 */
using System.Xml;

using BootstrapperUX.Models;
using CommonUtils.OsDebugLog;
using System.Collections.Generic;
using CommonUtils.OsFiles.XmlDocumentWrapper;

namespace MelsaLia.Models
{
    public class TorritixUWDBundleSettings : UWDBundleSettings
    {
        private const string PRE_INSTALL_HOOK = "PreInstallHookDLL";

        public string PreInstallHookDLL { get; set; }

        public TorritixUWDBundleSettings(UWDInstallBundle model) : base(model) { }

        /// <summary>
        /// When the base parse fails, its result is returned unchanged and the hook lookup is
        /// skipped; a missing SetupFlags node fails with its own message.
        /// </summary>
        protected override bool ParseSetupFlags(IXmlDocumentWrapper xmlDocWrapper)
        {
            bool bRes = base.ParseSetupFlags(xmlDocWrapper);
            if (bRes)
            {
                var setupFlags = xmlDocWrapper.SelectSingleNode("//UWDInstallerSettings/SetupFlags");
                if (setupFlags == null)
                {
                    m_model.ResultMessage = m_model.GetLocalizedString("IDS_SETUP_XML_MISSING_SETUP_FLAGS");
                    m_model.Logger.Log(LogLevel.Error, m_model.ResultMessage);
                    return false;
                }

                // Only the first matching child is taken and later duplicates are ignored; if none
                // is found the property stays null for validation to catch.
                foreach (XmlNode node in setupFlags.ChildNodes)
                {
                    if (node.Name == PRE_INSTALL_HOOK)
                    {
                        PreInstallHookDLL = node.InnerText;
                        break;
                    }
                }
            }

            return bRes;
        }

        protected override bool ValidateSetupFlags()
        {
            bool result = base.ValidateSetupFlags();
            // Skipped when base validation already failed, so the earlier ResultMessage is kept.
            if (result && (string.IsNullOrEmpty(PreInstallHookDLL)))
            {
                Logger.Instance.Log(LogLevel.Error, "PreInstallHookDLL is null or empty");
                var missingInformation = new List<string>()
                {
                    PRE_INSTALL_HOOK
                };
                string missingInfo = System.String.Join(", ", missingInformation);

                Dictionary<string, string> parameters = new Dictionary<string, string>() { { "MissingInformation", missingInfo } };
                m_model.ResultMessage = m_model.GetLocalizedString("IDS_SETUP_XML_MISSING_INFO", parameters);
                m_model.Logger.Log(LogLevel.Error, m_model.ResultMessage);
                result = false;
            }

            return result;
        }
    }
}
