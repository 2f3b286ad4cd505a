// Stand-in for Easy Mobile (EasyMobile). The GIF recorder keeps a blank frame per 1/fps s, as there is no renderer,
// and the export writes them as a real GIF file, the encoding handed to Sdcb.SimdCodecs.Gif. Giphy is a server that
// can't be had: its replacement keeps a copy of the file in a local folder and answers with a file:// URL. The toast,
// share and rating dialogs are device stand-ins that print what they would show.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Sdcb.SimdCodecs.Gif;
using UnityEngine;

namespace EasyMobile
{
    public static class RuntimeManager
    {
        static bool _initialized;

        public static bool IsInitialized() => _initialized;
        public static void Init() => _initialized = true;
    }

    public class RatingDialogContent
    {
        public RatingDialogContent(string title, string message, string lowRatingMessage, string highRatingMessage,
            string postponeButtonText, string refuseButtonText, string rateButtonText, string cancelButtonText, string feedbackButtonText)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }
        public string Message { get; }
    }

    public static class StoreReview
    {
        public static bool IsRatingRequestDisabled() => false;
        public static void RequestRating(RatingDialogContent content) => Console.WriteLine("[rating] " + content.Title + ": " + content.Message);
    }

    public static class NativeUI
    {
        public static void ShowToast(string message) => Console.WriteLine("[toast] " + message);
    }

    public static class Sharing
    {
        public static void ShareURL(string url, string subject) => Console.WriteLine("[share] " + url);
    }

    public class AnimatedClip : IDisposable
    {
        internal int _frameCount;

        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int FramePerSecond { get; internal set; }

        public void Dispose() => _frameCount = 0;
    }

    public class Recorder : MonoBehaviour
    {
        internal bool _isRecording;
        internal AnimatedClip _clip;
        int _width, _height, _fps, _maxFrames;
        float _sinceFrame;

        public void Setup(bool autoHeight, int width, int height, int fps, float length)
        {
            _width = width;
            _height = autoHeight ? width * Screen.height / Screen.width : height;
            _fps = fps;
            _maxFrames = (int)(fps * length);
        }

        internal void Begin()
        {
            _clip = new AnimatedClip { Width = _width, Height = _height, FramePerSecond = _fps };
            _sinceFrame = 0;
            _isRecording = true;
        }

        void Update()
        {
            if (!_isRecording)
                return;
            for (_sinceFrame += Time.unscaledDeltaTime; _sinceFrame >= 1f / _fps; _sinceFrame -= 1f / _fps)
                _clip._frameCount = Math.Min(_clip._frameCount + 1, _maxFrames);
        }
    }

    public class ClipPlayerUI : MonoBehaviour
    {
        public AnimatedClip Clip { get; internal set; }
    }

    public class GiphyUploadParams
    {
        public string localImagePath;
        public string tags;
        public string sourcePostUrl;
        public bool isHidden;
    }

    public static class Gif
    {
        public static void StartRecording(Recorder recorder) => recorder.Begin();
        public static bool IsRecording(Recorder recorder) => recorder._isRecording;

        public static AnimatedClip StopRecording(Recorder recorder)
        {
            recorder._isRecording = false;
            return recorder._clip;
        }

        public static void PlayClip(ClipPlayerUI player, AnimatedClip clip, float startDelay, bool loop) => player.Clip = clip;

        public static void ExportGif(AnimatedClip clip, string filename, int startFrame, int framesToExport, ThreadPriority threadPriority,
            Action<AnimatedClip, float> exportProgressCallback, Action<AnimatedClip, string> exportCompletedCallback) =>
            EasyMobileRunner.Run(Export(clip, filename, startFrame, framesToExport, exportProgressCallback, exportCompletedCallback));

        static IEnumerator Export(AnimatedClip clip, string filename, int startFrame, int count,
            Action<AnimatedClip, float> progress, Action<AnimatedClip, string> completed)
        {
            yield return null;
            var blank = new byte[clip.Width * clip.Height * 3];
            var frames = Enumerable.Range(0, Math.Max(0, Math.Min(count, clip._frameCount - startFrame)))
                .Select(_ => new GifAnimationFrame(blank, TimeSpan.FromSeconds(1.0 / clip.FramePerSecond))).ToList();
            string path = Path.Combine(Application.persistentDataPath, filename + ".gif");
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllBytes(path, GifEncoder.EncodeAnimation(frames, clip.Width, clip.Height, 3, new GifEncodeOptions()));
            progress(clip, 1f);
            yield return null;
            completed(clip, path);
        }
    }

    public static class Giphy
    {
        public static void Upload(GiphyUploadParams uploadParams, Action<float> uploadProgressCallback,
            Action<string> uploadCompletedCallback, Action<string> uploadFailedCallback) =>
            EasyMobileRunner.Run(Send(uploadParams, uploadProgressCallback, uploadCompletedCallback, uploadFailedCallback));

        public static void Upload(string username, string apiKey, GiphyUploadParams uploadParams, Action<float> uploadProgressCallback,
            Action<string> uploadCompletedCallback, Action<string> uploadFailedCallback) =>
            Upload(uploadParams, uploadProgressCallback, uploadCompletedCallback, uploadFailedCallback);

        static IEnumerator Send(GiphyUploadParams uploadParams, Action<float> progress, Action<string> completed, Action<string> failed)
        {
            yield return null;
            string source = uploadParams.localImagePath;
            if (!File.Exists(source) || new FileInfo(source).Length == 0)
            {
                failed(File.Exists(source) ? "The file is empty: " + source : "No file at " + source);
                yield break;
            }
            string folder = Path.Combine(Application.persistentDataPath, "Giphy");
            Directory.CreateDirectory(folder);
            string copy = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(source));
            File.Copy(source, copy);
            progress(1f);
            yield return null;
            completed(new Uri(copy).AbsoluteUri);
        }
    }

    // The hidden behaviour that runs the exports and uploads over later frames, kept across scenes.
    internal class EasyMobileRunner : MonoBehaviour
    {
        static EasyMobileRunner _instance;

        internal static void Run(IEnumerator work)
        {
            if (_instance == null)
            {
                _instance = new GameObject("[EasyMobile]").AddComponent<EasyMobileRunner>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            _instance.StartCoroutine(work);
        }
    }
}
