using System;
using System.ComponentModel;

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
		[Description("Unknown")]
		Unknown = 0,


		/// <summary>
		/// Inrusion detection
		/// </summary>
	    [Description("Passive Infra-red Detector")]
		PassiveIRDetector = 1,

		/// <summary>
		/// VMX Motion Alarms
		/// </summary>
		[Description("Video Motion Window")]
		VideoMotionWindow = 2,

		/// <summary>
		/// Same label text as VideoMotionWindow plus a trailing "2", so the two motion windows stay
		/// distinct in lists built from these labels. The numeric values run 0 to 9 without gaps;
		/// keep existing numbers unchanged when adding kinds, because alarms stored or received by
		/// number would otherwise map to a different kind.
		/// </summary>
		[Description("Video Motion Window 2")]
		VideoMotionWindow2 = 3,

		/// <summary>
		/// Microphone noise detection alarm
		/// </summary>
		[Description("Microphone Noise Detection")]
		MicrophoneNoiseDetection = 4,

		/// <summary>
		/// Fired every x seconds. IE for 5 seconds - it would fire every 5 seconds and therefore be a heartbeat.
		/// </summary>
		[Description("Periodic Event")]
		PeriodicEvent = 5,

		/// <summary>
		/// Physical click of a device button
		/// </summary>
		[Description("User Click")]
		UserClick = 6,

		/// <summary>
		/// Camera begins recording
		/// </summary>
		[Description("Recording Begin")]
		RecordingBegin = 7,

		/// <summary>
		/// Camera ends recording
		/// </summary>
		[Description("Recording End")]
		RecordingEnd = 8,

		/// <summary>
		/// Camera history image
		/// </summary>
		[Description("Recording History Image")]
		RecordingHistoryImage = 9,

	}

}
