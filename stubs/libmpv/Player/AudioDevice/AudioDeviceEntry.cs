// Replaces the maker's libmpv audio device entry (not served): one output device as the player lists it.
namespace libmpv.Player.AudioDevice
{
    public class AudioDeviceEntry
    {
        public string name;
        public string description;
    }
}
