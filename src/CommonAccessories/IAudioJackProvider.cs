namespace Briteza.CommonAccessories
{
	/// <summary>
	/// A device that owns a headphone jack: tells which audio device is the jack and whether the
	/// jack is switched on.
	/// </summary>
	public interface IAudioJackProvider
	{
		bool IsAudioJackDevice(string deviceName);
		AudioJackState GetAudioJackState();
	}
}
