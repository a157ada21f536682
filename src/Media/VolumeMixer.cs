/*
 * Reads and sets the volume and mute state of a process's audio session on the default playback
 * endpoint through Core Audio COM interfaces. Each public call finds the session by process id,
 * acts on it and releases it. Volume is exposed as 0–100 while the interface uses 0.0–1.0. When no
 * session matches, getters return null and setters do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarelix.Core.Media
{
    public static class VolumeMixer
    {
        public static float? GetApplicationVolume(int pid)
        {
            ISimpleAudioVolume volume = GetVolumeObject(pid);
            if (volume == null)
                return null;

            float level;
            volume.GetMasterVolume(out level);
            Marshal.ReleaseComObject(volume);
            // A scalar of 0.25 is reported as 25.
            return level * 100;
        }

        public static bool? GetApplicationMute(int pid)
        {
            ISimpleAudioVolume volume = GetVolumeObject(pid);
            if (volume == null)
                return null;

            bool mute;
            volume.GetMute(out mute);
            Marshal.ReleaseComObject(volume);
            return mute;
        }

        public static void SetApplicationVolume(int pid, float level)
        {
            ISimpleAudioVolume volume = GetVolumeObject(pid);
            if (volume == null)
                return;

            Guid guid = Guid.Empty;
            // A level of 40 is sent as 0.4, with an empty event context GUID.
            volume.SetMasterVolume(level / 100, ref guid);
            Marshal.ReleaseComObject(volume);
        }

        public static void SetApplicationMute(int pid, bool mute)
        {
            ISimpleAudioVolume volume = GetVolumeObject(pid);
            if (volume == null)
                return;

            Guid guid = Guid.Empty;
            volume.SetMute(mute, ref guid);
            Marshal.ReleaseComObject(volume);
        }

        /// <summary>
        /// Returns the first session on the default eRender/eMultimedia endpoint whose process id
        /// equals pid, or null. Non-matching sessions and every intermediate object are released
        /// here, and the caller releases the returned one.
        /// </summary>
        private static ISimpleAudioVolume GetVolumeObject(int pid)
        {
            // get the speakers (1st render + multimedia) device
            IMMDeviceEnumerator deviceEnumerator = (IMMDeviceEnumerator)(new MMDeviceEnumerator());
            IMMDevice speakers;
            deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out speakers);

            // activate the session manager. we need the enumerator
            Guid IID_IAudioSessionManager2 = typeof(IAudioSessionManager2).GUID;
            object o;
            speakers.Activate(ref IID_IAudioSessionManager2, 0, IntPtr.Zero, out o);
            IAudioSessionManager2 mgr = (IAudioSessionManager2)o;

            // enumerate sessions for on this device
            IAudioSessionEnumerator sessionEnumerator;
            mgr.GetSessionEnumerator(out sessionEnumerator);
            int count;
            sessionEnumerator.GetCount(out count);

            // search for an audio session with the required process-id
            ISimpleAudioVolume volumeControl = null;
            for (int i = 0; i < count; ++i)
            {
                IAudioSessionControl2 ctl;
                sessionEnumerator.GetSession(i, out ctl);

                int cpid;
                ctl.GetProcessId(out cpid);
                if (cpid == pid)
                {
                    // The same session object is cast to ISimpleAudioVolume; the 'as' cast yields
                    // null if the interface is missing, which callers treat as no session.
                    volumeControl = ctl as ISimpleAudioVolume;
                    break;
                }
                Marshal.ReleaseComObject(ctl);
            }
            Marshal.ReleaseComObject(sessionEnumerator);
            Marshal.ReleaseComObject(mgr);
            Marshal.ReleaseComObject(speakers);
            Marshal.ReleaseComObject(deviceEnumerator);
            return volumeControl;
        }
    }
}
