using Norrorel.Framework.Tracking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Norrorel.Framework.Exceptions;
using BestmixEnvironment = Jaldatia.Shared.Environment.JaldatiaEnvironment;
using BestmixEnvironmentConfiguration = Jaldatia.Shared.Environment.JaldatiaEnvironmentConfiguration;

namespace Norrorel.Framework.NorrorelEnums
{
    /// <summary>
    /// Provides the enumerator values for the application CurrentApplication
    /// </summary>
    public sealed class NorrorelApplication : NorrorelEnum
    {
        /// <summary>
        /// The current application
        /// </summary>
        public static NorrorelApplication CurrentApplication = null;

        /// <summary>
        /// A unit test fixture application
        /// </summary>
        public static NorrorelApplication TestApp = null;

        /// <summary>
        /// Bestmix
        /// </summary>
        public static NorrorelApplication Bestmix = null;

        /// <summary>
        /// Bestmix api server
        /// </summary>
        public static NorrorelApplication BestmixApiServer = null;

        /// <summary>
        /// Subscription manager (api client)
        /// </summary>
        public static NorrorelApplication SubscriptionManager = null;
        
        /// <summary>
        /// Subscription api server
        /// </summary>
        public static NorrorelApplication SubscriptionApiServer = null;

        /// <summary>
        /// Translation manager (Api client)
        /// </summary>
        public static NorrorelApplication TranslationManager = null;

        /// <summary>
        /// Translation api server
        /// </summary>
        public static NorrorelApplication TranslationApiServer = null;

        /// <summary>
        /// Adifood
        /// </summary>
        public static NorrorelApplication Adifood = null;

        /// <summary>
        /// Supply chain portal
        /// </summary>
        public static NorrorelApplication SupplyChainPortal = null;


        /// <summary>
        /// Gets the domain this application belongs to
        /// </summary>
        public NorrorelDomain Domain { get; private set; }

        /// <summary>
        /// The complete environment configuration.
        /// </summary>
        public BestmixEnvironmentConfiguration BestmixEnvironmentConfiguration { get; private set; }

        /// <summary>
        /// Convenience accessor for the current Bestmix environment snapshot.
        /// </summary>
        public BestmixEnvironment BestmixEnvironment => BestmixEnvironmentConfiguration.Environment;

        /// <summary>
        /// True when the configuration indicates a legacy environment.
        /// </summary>
        public bool IsLegacyEnvironment => BestmixEnvironmentConfiguration.IsLegacyEnvironment;

        /// <summary>
        /// Reads straight through the configuration, so it throws if no configuration has been set,
        /// which is the case until SetCurrentApplication has run for this instance.
        /// </summary>
        public bool IsInternalScope => BestmixEnvironmentConfiguration.IsInternalScope;

        /// <summary>
        /// Always the negation of IsInternalScope; there is no third scope value, so anything not
        /// internal counts as external.
        /// </summary>
        public bool IsExternalScope => !IsInternalScope;

        /// <summary>
        /// Legacy configurations are matched by their environment name alone; newer ones also need
        /// internal scope, so an external environment with purpose DEV is never reported as a dev
        /// environment.
        /// </summary>
        public bool IsDevEnvironment
        {
            get
            {
                if (BestmixEnvironmentConfiguration.IsLegacyEnvironment)
                {
                    return string.Equals(BestmixEnvironmentConfiguration.LegacyEnvironmentName, "DEV", StringComparison.OrdinalIgnoreCase);
                }

                return IsInternalScope && string.Equals(BestmixEnvironmentConfiguration.Environment.Purpose, "DEV", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Same pattern as IsDevEnvironment, matched against "DEVTST" and requiring internal scope
        /// for non-legacy configurations.
        /// </summary>
        public bool IsDevTstEnvironment
        {
            get
            {
                if (BestmixEnvironmentConfiguration.IsLegacyEnvironment)
                {
                    return string.Equals(BestmixEnvironmentConfiguration.LegacyEnvironmentName, "DEVTST", StringComparison.OrdinalIgnoreCase);
                }

                return IsInternalScope && string.Equals(BestmixEnvironmentConfiguration.Environment.Purpose, "DEVTST", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The legacy name for this environment is "UAT" while the non-legacy purpose is "PRDTST";
        /// non-legacy configurations must also be external scope.
        /// </summary>
        public bool IsPrdTstEnvironment
        {
            get
            {
                if (BestmixEnvironmentConfiguration.IsLegacyEnvironment)
                {
                    return string.Equals(BestmixEnvironmentConfiguration.LegacyEnvironmentName, "UAT", StringComparison.OrdinalIgnoreCase);
                }

                return IsExternalScope && string.Equals(BestmixEnvironmentConfiguration.Environment.Purpose, "PRDTST", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Comparisons ignore case, so "prd" and "PRD" match alike; non-legacy configurations must
        /// also be external scope.
        /// </summary>
        public bool IsPrdEnvironment
        {
            get
            {
                if (BestmixEnvironmentConfiguration.IsLegacyEnvironment)
                {
                    return string.Equals(BestmixEnvironmentConfiguration.LegacyEnvironmentName, "PRD", StringComparison.OrdinalIgnoreCase);
                }

                return IsExternalScope && string.Equals(BestmixEnvironmentConfiguration.Environment.Purpose, "PRD", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Convenience accessor for identifying the computed environment code.
        /// </summary>
        public string EnvironmentCode
        {
            // Legacy configurations have no environment object, so the legacy name stands in as
            // the code; the validation guarantees whichever is used is non-empty.
            get
            {
                if (BestmixEnvironmentConfiguration.IsLegacyEnvironment)
                {
                    return BestmixEnvironmentConfiguration.LegacyEnvironmentName;
                }

                return BestmixEnvironmentConfiguration.Environment.Code;
            }
        }


        /// <summary>
        /// Gets the version of the current application
        /// </summary>
        public string Version { get; private set; }


        /// <summary>
        /// Only assigned through SetCurrentApplication; until then it is null.
        /// </summary>
        public Framework.ApiInterfaces.INorrorelApiClient ApiClient { get; private set; }

        /// <summary>
        /// Kept as a factory so each caller asks for the cache when needed instead of holding one
        /// instance from start-up.
        /// </summary>
        public Func<Framework.ApiInterfaces.IListObjectCache> GetListObjectCache { get; private set; }

        public bool IsRunningInUiTestMode { get; private set; }

        /// <summary>
        /// Sets the current application
        /// </summary>
        /// <param name="app">The application, i.e. <code>NorrorelApplication.Bestmix</code>.</param>
        /// <param name="belongsToDomain">The domain this application belongs to.</param>
        /// <param name="environmentConfiguration">Environment info for the application</param>
        /// <param name="apiclient">The api client used by the application.</param>
        /// <param name="getListObjectCache">Factory for the list object cache.</param>
        /// <param name="isRunningInUiTestMode">Whether the application runs in UI test mode.</param>
        public static void SetCurrentApplication(NorrorelApplication app, NorrorelDomain belongsToDomain, BestmixEnvironmentConfiguration environmentConfiguration, Framework.ApiInterfaces.INorrorelApiClient apiclient, Func<Framework.ApiInterfaces.IListObjectCache> getListObjectCache, bool isRunningInUiTestMode = false)
        {
            // Validation runs before any property is assigned, so a bad configuration throws and
            // leaves both the instance and CurrentApplication untouched.
            ValidateEnvironmentConfiguration(environmentConfiguration);

            app.BestmixEnvironmentConfiguration = environmentConfiguration;
            app.Domain = belongsToDomain;
            // The version is taken from the assembly holding this class, not from the
            // application's entry assembly, so every application sharing this framework build
            // reports the same version.
            app.Version = FileVersionInfo.GetVersionInfo(typeof(NorrorelApplication).Assembly.Location).ProductVersion;
            app.ApiClient = apiclient;
            app.GetListObjectCache = getListObjectCache;
            app.IsRunningInUiTestMode = isRunningInUiTestMode;
            // Published last so other code never sees a current application whose properties are
            // only partly set.
            CurrentApplication = app;
        }

        /// <summary>
        /// Throws on the first structural problem; for non-legacy configurations all missing
        /// environment properties are gathered and reported together in one message.
        /// </summary>
        private static void ValidateEnvironmentConfiguration(BestmixEnvironmentConfiguration environmentConfiguration)
        {
            Ensure.That(environmentConfiguration != null, "environmentConfiguration must not be null");

            if (environmentConfiguration.IsLegacyEnvironment)
            {
                // The trace is written before the name check, so a failing legacy configuration
                // still leaves a record of which strategy was chosen.
                NorrorelTracker.TrackTrace(NorrorelTrackCategory.None, "NorrorelApplication configured with legacy deployment strategy", NorrorelTrackSeverity.Information, null);

                if (string.IsNullOrEmpty(environmentConfiguration.LegacyEnvironmentName))
                {
                    throw new InvalidOperationException("Legacy environment configuration requires \"Environment\" to be set.");
                }
            }
            else
            {
                NorrorelTracker.TrackTrace(NorrorelTrackCategory.None, "NorrorelApplication configured with BestmixEnvironment", NorrorelTrackSeverity.Information, null);

                // validate environment actually exists, all properties are not null
                if (environmentConfiguration.Environment == null)
                {
                    throw new InvalidOperationException(
                        "Non-legacy environment configuration requires Environment (BestmixEnvironment) to be set.");
                }

                // Empty strings count as missing just like null, because the environment checks
                // compare these values by name.
                var missing = new List<string>();
                var env = environmentConfiguration.Environment;
                if (string.IsNullOrEmpty(env.Code)) missing.Add(nameof(BestmixEnvironment.Code));
                if (string.IsNullOrEmpty(env.Location)) missing.Add(nameof(BestmixEnvironment.Location));
                if (string.IsNullOrEmpty(env.Purpose)) missing.Add(nameof(BestmixEnvironment.Purpose));
                if (string.IsNullOrEmpty(env.Scope)) missing.Add(nameof(BestmixEnvironment.Scope));
                if (string.IsNullOrEmpty(env.Variant)) missing.Add(nameof(BestmixEnvironment.Variant));

                if (missing.Count > 0)
                {
                    throw new InvalidOperationException(
                        "BestmixEnvironment has missing properties: " + string.Join(", ", missing));
                }

            }
        }

        /// <summary>
        /// Gets an enum value for the application with the specified name
        /// </summary>
        /// <param name="name">The application name</param>
        /// <returns>The corresponding NorrorelApplication</returns>
        public static NorrorelApplication GetByName(string name)
        {
            return GetByName<NorrorelApplication>(name);
        }

        /// <summary>
        /// Get all NorrorelApplication instances
        /// </summary>
        /// <returns>List of all applications</returns>
        public static List<NorrorelApplication> GetAll()
        {
            return GetAll<NorrorelApplication>();
        }
    }
}
