// Stand-in for Firebase: Cloud Storage, files kept in memory by bucket and path; a missing file fails the task.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Storage
{
	public sealed class FirebaseStorage
	{
		// Test hook: every stored file, keyed by its gs:// url.
		public static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		static FirebaseStorage instance;

		static FirebaseStorage() { FirebaseMainThread.OnReset(() => { lock (Files) Files.Clear(); }); }

		public static FirebaseStorage DefaultInstance => instance ?? (instance = new FirebaseStorage());

		public StorageReference RootReference => new StorageReference("gs://default/");
		public StorageReference GetReference(string location) => RootReference.Child(location);
		public StorageReference GetReferenceFromUrl(string fullUrl)
		{
			if (fullUrl == null || !fullUrl.StartsWith("gs://")) throw new ArgumentException("Not a gs:// url: " + fullUrl);
			return new StorageReference(fullUrl);
		}
	}

	public sealed class MetadataChange { }
	public sealed class UploadState { }

	public sealed class StorageMetadata
	{
		public string Path { get; internal set; }
		public long SizeBytes { get; internal set; }
	}

	public sealed class StorageException : Exception
	{
		public const int ErrorObjectNotFound = -13010;
		public const int ErrorDownloadSizeExceeded = -13032;
		public int ErrorCode { get; }
		public StorageException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
	}

	public sealed class StorageReference
	{
		readonly string url;
		internal StorageReference(string url) { this.url = url; }

		public string Bucket => url.Substring(5).Split('/')[0];
		public string Path => url.Substring(5 + Bucket.Length);
		public string Name => url.Substring(url.LastIndexOf('/') + 1);
		public StorageReference Child(string pathString) => new StorageReference(url.TrimEnd('/') + "/" + pathString.Trim('/'));

		/// <summary>
		/// Only the bytes are stored here. Metadata, progress reporting, cancellation and a resumed
		/// session are ignored, unlike the real SDK, which honours the cancellation token and
		/// reports upload progress.
		/// </summary>
		public Task<StorageMetadata> PutBytesAsync(byte[] bytes, MetadataChange customMetadata = null, IProgress<UploadState> progressHandler = null, CancellationToken cancelToken = default, Uri previousSessionUri = null)
		{
			lock (FirebaseStorage.Files) FirebaseStorage.Files[url] = (byte[])bytes.Clone();
			return Task.FromResult(new StorageMetadata { Path = Path, SizeBytes = bytes.Length });
		}

		public Task<byte[]> GetBytesAsync(long maxDownloadSizeBytes)
		{
			byte[] data;
			lock (FirebaseStorage.Files) FirebaseStorage.Files.TryGetValue(url, out data);
			if (data == null) return Task.FromException<byte[]>(new StorageException(StorageException.ErrorObjectNotFound, "Object does not exist at location: " + url));
			if (data.Length > maxDownloadSizeBytes) return Task.FromException<byte[]>(new StorageException(StorageException.ErrorDownloadSizeExceeded, "Download exceeds " + maxDownloadSizeBytes + " bytes"));
			return Task.FromResult((byte[])data.Clone());
		}

		public override string ToString() => url;
	}
}
