/*
 * Holds the events offered to plugins. GUILoaded carries no data, so its handlers receive the
 * single SumoVoid.Instance value.
 */
namespace Sumo.SumoExport
{
    public class Events
    {
        SumoAPI _api;
        public SumoEvent<SumoVoid> GUILoaded { get; private set; }

        public Events(SumoAPI api)
        {
            this._api = api;
            this.GUILoaded = new SumoEvent<SumoVoid>(api);
        }
    }

    public class SumoVoid
    {
        private SumoVoid() { }
        public static readonly SumoVoid Instance = new SumoVoid();
    }
}
