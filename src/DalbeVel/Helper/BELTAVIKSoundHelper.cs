/*
 * Plays one-shot sounds for card events. The loot-runner pick uses a bell-like clip synthesized in
 * memory and played 0.05 s late through one shared 2D AudioSource on the mod object. The scorpion
 * sound uses Assets.ScorpionGetOverHereSound, or failing that a WAV file found next to the
 * assembly or in the working directory and decoded by a small RIFF parser. The Sonigon paths build
 * or pick a SoundEvent and play it through SoundManager, with intensity scaled by the master and
 * SFX option volumes. The AudioSource and both generated or loaded clips are cached in static
 * fields after they first succeed.
 */
using DalbeVel;
using Photon.Pun;
using Sonigon;
using Sonigon.Internal;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnboundLib;

namespace DalbeVel.Helper
{
    public static class BELTAVIKSoundHelper
    {
        /// <summary>
        /// Created lazily by GetAudioSource and then reused for every 2D clip, so the loot and
        /// scorpion sounds share its volume setting.
        /// </summary>
        private static AudioSource _audioSource;
        private static AudioClip _lootRunnerPickClip;
        /// <summary>
        /// This stays null after a failed load, so each later scorpion request tries the file
        /// again.
        /// </summary>
        private static AudioClip _scorpionGetOverHereClip;
        /// <summary>
        /// One shared intensity object: PlayPlayerSpawnSound overwrites its intensity before each
        /// play instead of allocating a new one.
        /// </summary>
        private static readonly SoundParameterIntensity SoundIntensity = new SoundParameterIntensity(1f, UpdateMode.Continuous);

        public static void PlayLootRunnerPick(Player player)
        {
            Log("Loot Runner pick sound requested.");
            // Only the chime is played, at 0.5, and the player serves only as a null check before
            // scheduling.
            PlayUnityLootSoundDelayed(player, 0.05f);
        }

        public static void PlayScorpionGetOverHere(Player player)
        {
            if (player == null) return;
            AudioClip scorpionClip = Assets.ScorpionGetOverHereSound;
            // This falls back to the external WAV only when the bundled asset is missing, and if
            // both are null PlayAudioClip2D logs and plays nothing.
            if (scorpionClip == null) scorpionClip = GetScorpionGetOverHereClip();
            PlayAudioClip2D(scorpionClip, 0.8f, "Scorpion get-over-here");
        }
        private static void PlayUnityLootSoundDelayed(Player player, float delay)
        {
            if (player == null || DalbeVel.instance == null) return;
            DalbeVel.instance.ExecuteAfterSeconds(delay, () =>
            {
                PlayUnity2DSound(0.5f);
            });
        }

        /// <summary>
        /// The player ID is captured instead of the Player, so the callback looks the player up
        /// again after the delay and uses the mod's own transform if that player is gone.
        /// </summary>
        private static void PlayNecronomiconStyleSoundDelayed(Player player, float delay)
        {
            if (player == null || DalbeVel.instance == null) return;
            var playerId = player.playerID;
            DalbeVel.instance.ExecuteAfterSeconds(delay, () =>
            {
                var currentPlayer = FindPlayer(playerId);
                var target = currentPlayer != null ? currentPlayer.transform : DalbeVel.instance.transform;
                PlayNecronomiconStyleSound(target);
            });
        }

        private static void PlayNecronomiconStyleSound(Transform target)
        {
            if (target == null || SoundManager.Instance == null)
            {
                Log("Necronomicon-style sound unavailable: missing target or SoundManager.");
                return;
            }

            AudioClip audioClip = Assets.DemRes1;
            if (audioClip == null)
            {
                Log("Necronomicon-style sound unavailable: Assets.DemRes1 is null.");
                return;
            }

            // Each call builds a new SoundContainer and SoundEvent, fills slot 0 of each array,
            // and enables volume intensity so that the intensity below applies.
            SoundContainer soundContainer = ScriptableObject.CreateInstance<SoundContainer>();
            soundContainer.audioClip[0] = audioClip;
            soundContainer.setting.volumeIntensityEnable = true;

            SoundEvent soundEvent = ScriptableObject.CreateInstance<SoundEvent>();
            soundEvent.soundContainerArray[0] = soundContainer;

            SoundParameterIntensity intensity = new SoundParameterIntensity(0.5f, UpdateMode.Once);
            // With localScale.x 1 and both option volumes at 1, the intensity is 1 / 1.2 × 1.15 ≈
            // 0.958, and it scales linearly with player size.
            intensity.intensity = target.localScale.x * Optionshandler.vol_Master * Optionshandler.vol_Sfx / 1.2f * 1.15f;

            SoundManager.Instance.Play(soundEvent, target, intensity);
            Log("Necronomicon-style DemRes1 sound played.");
        }

        private static void PlayPlayerSpawnSoundDelayed(Player player, float delay, float volume)
        {
            if (player == null || DalbeVel.instance == null) return;
            var playerId = player.playerID;
            DalbeVel.instance.ExecuteAfterSeconds(delay, () =>
            {
                var currentPlayer = FindPlayer(playerId);
                // If the player is gone, the sound is played at SoundManager's transform. If
                // SoundManager is also missing, the target is null and PlayPlayerSpawnSound
                // returns.
                var target = currentPlayer != null ? currentPlayer.transform : SoundManager.Instance?.GetTransform();
                // The synthesized chime plays at full volume alongside the spawn sound.
                PlayUnity2DSound(1f);
                PlayPlayerSpawnSound(currentPlayer, target, volume);
            });
        }

        private static void PlayPlayerSpawnSound(Player player, Transform target, float volume)
        {
            if (SoundManager.Instance == null || target == null) return;
            var soundEvent = GetPlayerSpawnSound(player);
            if (soundEvent == null)
            {
                Log("Player spawn sound was not available.");
                return;
            }

            // This mutates the shared static intensity, so the value set here lasts until the next
            // spawn sound sets it again.
            SoundIntensity.intensity = volume * Optionshandler.vol_Master * Optionshandler.vol_Sfx;
            SoundManager.Instance.Play(soundEvent, target, SoundIntensity);
            Log("Sonigon player spawn sound played.");
        }

        private static void PlayUnity2DSound(float volume)
        {
            AudioSource audioSource = GetAudioSource();
            AudioClip clip = GetLootRunnerPickClip();
            PlayAudioClip2D(clip, volume, "Unity 2D loot");
        }

        /// <summary>
        /// A null source or clip only logs. Otherwise the clip plays as a one-shot, so overlapping
        /// calls do not cut each other off.
        /// </summary>
        private static void PlayAudioClip2D(AudioClip clip, float volume, string label)
        {
            AudioSource audioSource = GetAudioSource();
            if (audioSource == null || clip == null)
            {
                Log(label + " sound unavailable.");
                return;
            }

            // Source volume and one-shot scale are both set to the clamped value, and Unity
            // multiplies them, so a request of 0.5 plays at 0.25 of the clip's level.
            audioSource.volume = Mathf.Clamp01(volume);
            audioSource.PlayOneShot(clip, Mathf.Clamp01(volume));
            Log(label + " sound played.");
        }

        /// <summary>
        /// Reuses an existing AudioSource on the mod object or adds one. It is set to 2D
        /// (spatialBlend 0), to play while the listener is paused, and to priority 0. Nothing is
        /// cached when the mod instance is missing.
        /// </summary>
        private static AudioSource GetAudioSource()
        {
            if (_audioSource != null) return _audioSource;
            if (DalbeVel.instance == null) return null;

            _audioSource = DalbeVel.instance.gameObject.GetComponent<AudioSource>();
            if (_audioSource == null)
            {
                _audioSource = DalbeVel.instance.gameObject.AddComponent<AudioSource>();
            }

            _audioSource.playOnAwake = false;
            _audioSource.loop = false;
            _audioSource.spatialBlend = 0f;
            _audioSource.ignoreListenerPause = true;
            _audioSource.priority = 0;
            _audioSource.volume = 1f;
            return _audioSource;
        }

        /// <summary>
        /// The chime is synthesized once, then cached.
        /// </summary>
        private static AudioClip GetLootRunnerPickClip()
        {
            if (_lootRunnerPickClip != null) return _lootRunnerPickClip;

            const int sampleRate = 44100;
            const float duration = 0.48f;
            // 44100 × 0.48 gives 21168 mono samples.
            int sampleCount = Mathf.CeilToInt(sampleRate * duration);
            float[] samples = new float[sampleCount];

            for (int i = 0; i < sampleCount; i++)
            {
                float t = i / (float)sampleRate;
                float normalized = t / duration;
                // The attack rises over the first 8% of the clip. The release falls from 62% to
                // the end. Both are multiplied by an exponential decay of exp(-1.35 × normalized).
                float attack = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(normalized / 0.08f));
                float release = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((normalized - 0.62f) / 0.38f));
                float envelope = attack * release * Mathf.Exp(-normalized * 1.35f);

                float bellLow = Mathf.Sin(2f * Mathf.PI * 587.3295f * t);
                // Mathf.Max holds each later partial at sin(0) = 0 until its start time, so the
                // tones enter at 0, 0.055, 0.13 and 0.2 seconds.
                float bellHigh = Mathf.Sin(2f * Mathf.PI * 739.9888f * Mathf.Max(0f, t - 0.055f));
                float bellTopper = Mathf.Sin(2f * Mathf.PI * 987.7666f * Mathf.Max(0f, t - 0.13f));
                float bellWash = Mathf.Sin(2f * Mathf.PI * 1174.659f * Mathf.Max(0f, t - 0.2f));

                // The partial weights add up to 0.90, and after the 0.55 gain the peak amplitude
                // is at most 0.495.
                samples[i] = (bellLow * 0.36f + bellHigh * 0.28f + bellTopper * 0.18f + bellWash * 0.08f) * envelope * 0.55f;
            }

            _lootRunnerPickClip = AudioClip.Create("BELTAVIK_LootRunnerPick_2D", sampleCount, 1, sampleRate, false);
            _lootRunnerPickClip.SetData(samples, 0);
            return _lootRunnerPickClip;
        }

        private static AudioClip GetScorpionGetOverHereClip()
        {
            if (_scorpionGetOverHereClip != null) return _scorpionGetOverHereClip;

            string soundPath = GetScorpionExternalSoundPath();
            // A missing file is logged and returns null without caching, and load errors are
            // caught below, so a bad file never throws to the caller.
            if (string.IsNullOrEmpty(soundPath) || !File.Exists(soundPath))
            {
                Log("Scorpion external sound file not found. Expected scorpion_get_over_here.wav near GARRALOR.dll.");
                return null;
            }

            try
            {
                _scorpionGetOverHereClip = LoadWav(soundPath, "BELTAVIK_Scorpion_GetOverHere");
                return _scorpionGetOverHereClip;
            }
            catch (Exception ex)
            {
                Log("Failed to load Scorpion external sound: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Checks the assembly's folder first, then the working directory. If neither holds the
        /// file, it still returns a path (the assembly-folder one when known), which the caller's
        /// File.Exists check then rejects.
        /// </summary>
        private static string GetScorpionExternalSoundPath()
        {
            string assemblyLocation = typeof(DalbeVel).Assembly.Location;
            string modFolder = string.IsNullOrEmpty(assemblyLocation) ? null : Path.GetDirectoryName(assemblyLocation);

            if (!string.IsNullOrEmpty(modFolder))
            {
                string nearDll = Path.Combine(modFolder, "scorpion_get_over_here.wav");
                if (File.Exists(nearDll)) return nearDll;
            }

            string inCurrentDirectory = Path.Combine(Environment.CurrentDirectory, "scorpion_get_over_here.wav");
            if (File.Exists(inCurrentDirectory)) return inCurrentDirectory;

            return string.IsNullOrEmpty(modFolder) ? inCurrentDirectory : Path.Combine(modFolder, "scorpion_get_over_here.wav");
        }

        private static AudioClip LoadWav(string path, string clipName)
        {
            byte[] data = File.ReadAllBytes(path);
            // 44 bytes is the size of a minimal header. Both tag checks, at offsets 0 and 8, must
            // pass or an InvalidDataException is thrown.
            if (data.Length < 44) throw new InvalidDataException("WAV file is too small.");
            if (ReadInt32(data, 0) != 0x46464952 || ReadInt32(data, 8) != 0x45564157) throw new InvalidDataException("File is not a RIFF/WAVE file.");

            int offset = 12;
            int channels = 0;
            int sampleRate = 0;
            int bitsPerSample = 0;
            int audioFormat = 0;
            int dataOffset = -1;
            int dataSize = 0;

            // This walks the chunks after the 12-byte header. Each chunk has a 4-character ASCII
            // ID and a 32-bit size, both read with BitConverter.
            while (offset + 8 <= data.Length)
            {
                string chunkId = Encoding.ASCII.GetString(data, offset, 4);
                int chunkSize = ReadInt32(data, offset + 4);
                int chunkDataOffset = offset + 8;

                // The format fields are recorded only if this chunk comes before the data chunk,
                // because the loop stops at data.
                if (chunkId == "fmt ")
                {
                    audioFormat = ReadInt16(data, chunkDataOffset);
                    channels = ReadInt16(data, chunkDataOffset + 2);
                    sampleRate = ReadInt32(data, chunkDataOffset + 4);
                    // Format, channels, sample rate and bit depth sit at offsets 0, 2, 4 and 14 of
                    // the fmt body.
                    bitsPerSample = ReadInt16(data, chunkDataOffset + 14);
                }
                else if (chunkId == "data")
                {
                    dataOffset = chunkDataOffset;
                    dataSize = chunkSize;
                    break;
                }

                // Odd-sized chunks carry one pad byte, so a chunk of size 5 advances the offset by
                // 8 + 5 + 1.
                offset = chunkDataOffset + chunkSize + (chunkSize % 2);
            }

            if (dataOffset < 0 || dataSize <= 0) throw new InvalidDataException("WAV data chunk was not found.");
            if (channels <= 0 || sampleRate <= 0) throw new InvalidDataException("WAV format chunk is invalid.");
            // Only format codes 1 and 3 are accepted, and any other code throws.
            if (audioFormat != 1 && audioFormat != 3) throw new InvalidDataException("Only PCM and IEEE float WAV files are supported.");

            int bytesPerSample = bitsPerSample / 8;
            // Samples are interleaved across channels. For example, 400000 bytes of 16-bit stereo
            // give 200000 samples and 100000 frames.
            int sampleCount = dataSize / bytesPerSample;
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                int sampleOffset = dataOffset + i * bytesPerSample;
                samples[i] = ReadSample(data, sampleOffset, bitsPerSample, audioFormat);
            }

            AudioClip clip = AudioClip.Create(clipName, sampleCount / channels, channels, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// Converts one sample to a float near [-1, 1]. 32-bit float data is read as is, 8-bit is
        /// unsigned around 128, and the signed widths are divided by 2 to the power (bits - 1).
        /// </summary>
        private static float ReadSample(byte[] data, int offset, int bitsPerSample, int audioFormat)
        {
            if (audioFormat == 3 && bitsPerSample == 32) return BitConverter.ToSingle(data, offset);

            switch (bitsPerSample)
            {
                case 8:
                    return (data[offset] - 128) / 128f;
                case 16:
                    return BitConverter.ToInt16(data, offset) / 32768f;
                case 24:
                    int value = data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16);
                    // This sign-extends the 24-bit value. For example, bytes 00 00 80 give
                    // 0x800000, which becomes -8388608 and maps to -1.0.
                    if ((value & 0x800000) != 0) value |= unchecked((int)0xFF000000);
                    return value / 8388608f;
                case 32:
                    return BitConverter.ToInt32(data, offset) / 2147483648f;
                default:
                    throw new InvalidDataException("Unsupported WAV bit depth: " + bitsPerSample);
            }
        }

        private static short ReadInt16(byte[] data, int offset)
        {
            return BitConverter.ToInt16(data, offset);
        }

        private static int ReadInt32(byte[] data, int offset)
        {
            return BitConverter.ToInt32(data, offset);
        }

        /// <summary>
        /// Chooses a spawn sound by |playerID| modulo the array length, so ID 5 with 4 sounds picks
        /// index 1. A null player uses index 0.
        /// </summary>
        private static SoundEvent GetPlayerSpawnSound(Player player)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.soundCharacterSpawn == null || PlayerManager.instance.soundCharacterSpawn.Length == 0)
            {
                return null;
            }

            int soundIndex = 0;
            if (player != null) soundIndex = Mathf.Abs(player.playerID) % PlayerManager.instance.soundCharacterSpawn.Length;
            return PlayerManager.instance.soundCharacterSpawn[soundIndex];
        }

        /// <summary>
        /// A linear scan over the current player list that returns null when the manager, the list
        /// or a matching ID is missing.
        /// </summary>
        private static Player FindPlayer(int playerId)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return null;
            foreach (var player in PlayerManager.instance.players)
            {
                if (player != null && player.playerID == playerId) return player;
            }
            return null;
        }

        private static void Log(string message)
        {
            // Every message gets the same prefix, and nothing is logged while ModLogger is null.
            DalbeVel.ModLogger?.LogInfo("[BELTAVIK][Sound] " + message);
        }
    }
}
