using System;

namespace MobotixPlugin

{
	/// <summary>
	/// Type of Mobotix camera/device alarm
	/// </summary>
	public enum MobotixAlarmType
	{
		/// <summary>
		/// Unknown alarm
		/// </summary>
		[global::DataCodec.Label("Unknown")]
		Unknown = 0,


		/// <summary>
		/// Inrusion detection
		/// </summary>
	    [global::DataCodec.Label("Passive Infra-red Detector")]
		PassiveIRDetector = 1,

		/// <summary>
		/// VMX Motion Alarms
		/// </summary>
		[global::DataCodec.Label("Video Motion Window")]
		VideoMotionWindow = 2,

		/// <summary>
		/// Same label text as VideoMotionWindow plus a trailing "2", so the two motion windows stay
		/// distinct in lists built from these labels. The numeric values run 0 to 9 without gaps;
		/// keep existing numbers unchanged when adding kinds, because alarms stored or received by
		/// number would otherwise map to a different kind.
		/// </summary>
		[global::DataCodec.Label("Video Motion Window 2")]
		VideoMotionWindow2 = 3,

		/// <summary>
		/// Microphone noise detection alarm
		/// </summary>
		[global::DataCodec.Label("Microphone Noise Detection")]
		MicrophoneNoiseDetection = 4,

		/// <summary>
		/// Fired every x seconds. IE for 5 seconds - it would fire every 5 seconds and therefore be a heartbeat.
		/// </summary>
		[global::DataCodec.Label("Periodic Event")]
		PeriodicEvent = 5,

		/// <summary>
		/// Physical click of a device button
		/// </summary>
		[global::DataCodec.Label("User Click")]
		UserClick = 6,

		/// <summary>
		/// Camera begins recording
		/// </summary>
		[global::DataCodec.Label("Recording Begin")]
		RecordingBegin = 7,

		/// <summary>
		/// Camera ends recording
		/// </summary>
		[global::DataCodec.Label("Recording End")]
		RecordingEnd = 8,

		/// <summary>
		/// Camera history image
		/// </summary>
		[global::DataCodec.Label("Recording History Image")]
		RecordingHistoryImage = 9,

	}

}
