// Stands in for Plugin.Media (CrossMedia, IMedia, StoreCameraMediaOptions, MediaFile), written from this app's calls.
// There is no camera or gallery: taking or picking a photo asks the device for an image file through
// MediaDevice.GetImageFile, which the launcher answers from its terminal and a test sets.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
	public static class CrossMedia
	{
		public static IMedia Current { get; } = new DeviceMedia();
	}

	/// <summary>The device's side: given "take" or "pick", returns the path of an image file, or null when cancelled.</summary>
	public static class MediaDevice
	{
		public const string Take = "take", Pick = "pick";
		public static Func<string, Task<string>> GetImageFile { get; set; }
	}

	class DeviceMedia : IMedia
	{
		public bool IsCameraAvailable => MediaDevice.GetImageFile != null;
		public bool IsTakePhotoSupported => MediaDevice.GetImageFile != null;
		public bool IsPickPhotoSupported => MediaDevice.GetImageFile != null;

		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Ask(MediaDevice.Take);
		public Task<MediaFile> PickPhotoAsync() => Ask(MediaDevice.Pick);

		static async Task<MediaFile> Ask(string kind)
		{
			var device = MediaDevice.GetImageFile ?? throw new NotSupportedException("This device has no camera or gallery.");
			var path = await device(kind);
			return path == null ? null : new MediaFile(path);
		}
	}
}

namespace Plugin.Media.Abstractions
{
	public interface IMedia
	{
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
		Task<MediaFile> PickPhotoAsync();
	}

	public class StoreCameraMediaOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
	}

	public class MediaFile : IDisposable
	{
		bool disposed;

		public MediaFile(string path) { Path = path; }

		public string Path { get; }

		/// <summary>A new stream over the file on every call.</summary>
		public Stream GetStream()
		{
			if (disposed) throw new ObjectDisposedException(nameof(MediaFile));
			return File.OpenRead(Path);
		}

		public void Dispose() => disposed = true;
	}
}
