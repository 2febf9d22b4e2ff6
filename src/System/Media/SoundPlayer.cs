//
// System.Media.SoundPlayer.cs
//

using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;
using Symbian;

namespace System.Media {
	/// <summary>
	/// Plays a sound file through a native player object whose pointer is kept in _this. Load
	/// creates that object from SoundLocation, and the playback, volume, duration and error calls
	/// pass the pointer back to the native library.
	/// </summary>
	internal class SoundPlayer : Component {
		#region Fields
		
		/// <summary>
		/// Zero until Load runs; Play uses zero to decide whether to load first.
		/// </summary>
		nint _this = 0;
		
		Stream stream;
		object tag;

		AsyncCompletedEventHandler loadCompletedHandler;
		EventHandler soundLocationChangedHandler;
		EventHandler streamChangedHandler;

		int loadTimeout = 10000;
		string soundLocation = "";

		#endregion Fields

		/// <summary>
		/// The imports are bound by export ordinal. NewL, MaxVolumeExtern and DurationExtern use
		/// Cdecl, while the rest use ThisCall with thisPtr as the instance.
		/// </summary>
		[DllImport("nativehelper.dll", EntryPoint = "#114", CallingConvention = CallingConvention.Cdecl)]
		static extern nint NewL(ref TPtrC16 fileName);

		[DllImport("nativehelper.dll", EntryPoint = "#336", CallingConvention = CallingConvention.Cdecl)]
		static extern int MaxVolumeExtern(nint thisPtr);
		
		[DllImport("nativehelper.dll", EntryPoint = "#335", CallingConvention = CallingConvention.Cdecl)]
		static extern int DurationExtern(nint thisPtr);

		[DllImport("nativehelper.dll", EntryPoint = "#115", CallingConvention = CallingConvention.ThisCall)]
		static extern void PlayExtern(nint thisPtr);
		
		[DllImport("nativehelper.dll", EntryPoint = "#116", CallingConvention = CallingConvention.ThisCall)]
		static extern void Stop(nint thisPtr);
		
		[DllImport("nativehelper.dll", EntryPoint = "#117", CallingConvention = CallingConvention.ThisCall)]
		static extern int GetError(nint thisPtr);
		
		[DllImport("nativehelper.dll", EntryPoint = "#118", CallingConvention = CallingConvention.ThisCall)]
		static extern bool IsLoaded(nint thisPtr);
		
		[DllImport("nativehelper.dll", EntryPoint = "#119", CallingConvention = CallingConvention.ThisCall)]
		static extern int GetVolumeExtern(nint thisPtr);
		
		[DllImport("nativehelper.dll", EntryPoint = "#120", CallingConvention = CallingConvention.ThisCall)]
		static extern void SetVolumeExtern(nint thisPtr, int volume);
		
		#region Constructors
		
		public SoundPlayer() {
		}

		/// <summary>
		/// A missing file throws FileNotFoundException before Load runs, so no native player is
		/// created.
		/// </summary>
		public SoundPlayer (string soundLocation)
		{
			this.soundLocation = soundLocation;
			if (!File.Exists (soundLocation)) {
				throw new FileNotFoundException (soundLocation + " could not be found");
			}
			Load();
		}
		#endregion Constructors

		#region Properties
		
		public bool IsLoadCompleted {
			get {
				return IsLoaded(_this);
			}
		}
		
		/// <summary>
		/// Calls the static extern overload with the current native pointer.
		/// </summary>
		public int GetError() {
			return GetError(_this);
		}
		
		public int LoadTimeout {
			get {
				return loadTimeout;
			}
			set {
				loadTimeout = value;
			}
		}
		
		public string SoundLocation {
			get {
				return soundLocation;
			}
			set {
				soundLocation = value;
			}
		}

		public Stream Stream {
			get {
				return stream;
			}
			set {
				stream = value;
			}
		}

		public object Tag {
			get {
				return tag;
			}
			set {
				tag = value;
			}
		}
		#endregion Properties

		#region Events
		public event AsyncCompletedEventHandler LoadCompleted  {
			[MethodImpl (MethodImplOptions.Synchronized)]
			add {
				loadCompletedHandler += value;
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove {
				loadCompletedHandler -= value;
			}
		}

		public event EventHandler SoundLocationChanged {
			[MethodImpl (MethodImplOptions.Synchronized)]
			add {
				soundLocationChangedHandler += value;
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove {
				soundLocationChangedHandler -= value;
			}
		}

		public event EventHandler StreamChanged {
			[MethodImpl (MethodImplOptions.Synchronized)]
			add {
				streamChangedHandler += value;
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove {
				streamChangedHandler -= value;
			}
		}
		#endregion Events
		
		#region Methods
	
		protected override void Dispose (bool disposing) {
			base.Dispose (disposing);
		}
				
		public unsafe void Load() {
			// Pinned, so that the host reads the name where the descriptor points
			fixed (char* pinned = soundLocation) {
				TPtrC16 desc = new TPtrC16 (soundLocation);
				// Every call replaces _this with the pointer NewL returns.
				_this = NewL(ref desc);
			}
		}

		/// <summary>
		/// Runs Load synchronously on the calling thread.
		/// </summary>
		public void LoadAsync()
		{
			Load();
		}

		protected virtual void OnLoadCompleted (AsyncCompletedEventArgs e)
		{
		}

		protected virtual void OnSoundLocationChanged (EventArgs e)
		{
		}

		protected virtual void OnStreamChanged (EventArgs e)
		{
		}
		
		public void Play() {
			// Loads SoundLocation first when nothing is loaded yet
			if (_this == 0)
				Load ();
			PlayExtern(_this);
		}
		
		internal int Duration()
		{
			return DurationExtern(_this);
		}
		
		internal void SetVolume(int value)
		{
			int maxVolume = MaxVolumeExtern(_this);
			// Maps a 0–10 scale onto the native range, with no range check on value. Example:
			// maximum 9 and value 5 give 0.9 × 5 = 4.5, truncated to 4.
			int volume = (int)((maxVolume/10.0f)* value);
			SetVolumeExtern(_this, volume);
		}
		
		internal int GetVolume()
		{
			float volume = GetVolumeExtern(_this);
			float maxVolume = MaxVolumeExtern(_this);
			// The inverse of SetVolume on the same 0–10 scale, truncating toward zero. Example:
			// native volume 4 with maximum 9 gives 4.44, so 4; SetVolume(5) followed by GetVolume
			// therefore reads back 4.
			return (int)((volume / maxVolume) * 10);
		}
		
		public void Stop() {
			Stop(_this);
		}
		#endregion

	}
}
