/*
 * Keeps the latest app configuration response and raises FeaturesEnabledChanged when a different
 * one is stored. A static check maps each feature to its enable switch: InsertWebContent is read
 * from the registry, and any other feature counts as enabled.
 */
using System.Diagnostics;
using JalvoRio.SharedUtilities;

namespace JalvoRio.PowerPointAdaptee {
  public delegate void FeaturesEnabledChangedEvent();

  public class AppConfigManager {

    public enum Feature {
      InsertWebContent
    }

    private ConfigAppJsonResponse config;
    public ConfigAppJsonResponse Config {
      get {
        return this.config;
      }
    }

    public event FeaturesEnabledChangedEvent FeaturesEnabledChanged;

    public AppConfigManager() {
      this.config = null;
    }
    
    public static bool IsFeatureEnabled(Feature feature) {
      switch (feature) {
        case Feature.InsertWebContent: return RegistryUtilities.WebsitesEnabled();
        default: return true;
      }
    }

    public bool UpdateAppConfig(ConfigAppJsonResponse appConfig) {
      // A change is decided by the != operator on the two responses. Storing an equal response
      // returns false and fires no event.
      bool changed = this.config != appConfig;
      
      this.config = appConfig;

      if ( changed && FeaturesEnabledChanged != null ) {
        Trace.TraceInformation("Firing features changed event");
        FeaturesEnabledChanged();
      }

      return changed;
    }
  }
}
