/*
 * Wraps the server's authentication endpoints as static calls that check their arguments, build
 * key/value dictionaries or query strings, and hand them to ApiBase for GET or POST. Sign-in,
 * reset-code checking and SMS activation return typed results, while device registration,
 * reset-code sending and account lookup return nothing. The profile photo path first gzips the
 * caller's stream into memory through CompressStreamAsync and then uploads that buffer. Methods
 * not marked async throw their ArgumentNullException at the call itself, while the async ones
 * place it in the returned task.
 */
using Fentadex.Model;
using Fentadex.Services.Data;
using Fentadex.Services.Http;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http.Handlers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fentadex.Services.Accounts
{
	public static class AuthApi
	{
		public static Task<AppVersion> GetLatestVersionAsync()
		{
			return ApiBase.GetResponseAsync<AppVersion>("/api/auth/latest-version");
		}

		public static async Task<AuthToken> SignInAsync(string userName, string password)
		{
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}
			if (userName == null)
			{
				throw new ArgumentNullException("userName");
			}

			return await ApiBase.PostAndGetResponse<AuthToken>("/api/auth/sign-in", new Dictionary<string, string>
			{
				["UserName"] = userName,
				["Password"] = password
			},true);
		}

		public static async Task SendResetPasswordCodeAsync(string userName)
		{
			if (userName == null)
			{
				throw new ArgumentNullException("userName");
			}

			await ApiBase.PostWithNoResponseAsync("/api/auth/send-reset-password-code", new Dictionary<string, string>
			{
				["UserName"] = userName,
			});
		}

		/// <summary>
		/// Not async, so a null token or an unsupported platform throws straight to the caller
		/// before any request; Apple maps to "apns" and Google to "gcm".
		/// </summary>
		public static Task RegisterDeviceAsync(PlatformType platform, string deviceToken)
		{
			if (deviceToken == null)
			{
				throw new ArgumentNullException("deviceToken");
			}

			var platformString = GetPlatformStringFromType(platform);

			return ApiBase.PostWithNoResponseAsync("/api/auth/register-device", new Dictionary<string, string>
			{
				["Platform"] = platformString,
				["DeviceToken"] = deviceToken
			});
		}

		public static Task UnregisterDeviceAsync(string deviceToken)
		{
			if (deviceToken == null)
			{
				throw new ArgumentNullException("deviceToken");
			}

			return ApiBase.PostWithNoResponseAsync("/api/auth/unregister-device", new Dictionary<string, string>
			{
				["DeviceToken"] = deviceToken
			});
		}

		/// <summary>
		/// Compresses the whole input into a MemoryStream and uploads it under fileName with ".gz"
		/// appended, so "avatar.jpg" is sent as "avatar.jpg.gz"; onProgress and cancellationToken
		/// reach only the upload, not the compression.
		/// </summary>
		public static async Task<ProfilePhotoResponse> PostProfileImageAsync(Stream stream, string fileName, Action<HttpProgressEventArgs> onProgress = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
		{
			using (var memoryStream = new MemoryStream())
			{
				await CompressStreamAsync(stream, memoryStream);

				memoryStream.Seek(0, SeekOrigin.Begin);

				return await ApiBase.PostWithStreamAsync<ProfilePhotoResponse>("/api/auth/upload-profile-photo",
					memoryStream, fileName + ".gz", onProgress, cancellationToken);
			}
		}

		public static async Task<VerifySmsCodeResult> VerifyResetPasswordCodeAsync(string userName, string code)
		{
			if (userName == null)
			{
				throw new ArgumentNullException("userName");
			}
			if (code == null)
			{
				throw new ArgumentNullException("code");
			}

			return await ApiBase.PostAndGetResponse<VerifySmsCodeResult>("/api/auth/verify-reset-password-code", new Dictionary<string, string>
			{
				["UserName"] = userName,
				["Code"] = code
			},true);
		}

		public static async Task<CompleteSmsActivationFlowResult> CompleteSmsActivationFlowAsync(string userName, string code, string password, string confirmPassword)
		{
			if (userName == null)
			{
				throw new ArgumentNullException("userName");
			}
			if (code == null)
			{
				throw new ArgumentNullException("code");
			}
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}
			if (confirmPassword == null)
			{
				throw new ArgumentNullException("confirmPassword");
			}

			return await ApiBase.PostAndGetResponse<CompleteSmsActivationFlowResult>("/api/auth/complete-sms-activation-flow", new Dictionary<string, string>
			{
				["UserName"] = userName,
				["Code"] = code,
				["Password"] = password,
				["ConfirmPassword"] = confirmPassword
			},true);
		}

		public static Task FindAccountAsync(string userName)
		{
			if (userName == null)
			{
				throw new ArgumentNullException("userName");
			}

			// The user name is escaped so spaces or characters such as '&' cannot break the query
			// string; "a b" becomes "a%20b".
			var url = string.Format(CultureInfo.InvariantCulture, "/api/auth/find-account?userName={0}", Uri.EscapeDataString(userName));

			return ApiBase.GetWithNoResponseAsync(url);
		}

		private static async Task CompressStreamAsync(Stream input, Stream output)
		{
			// leaveOpen is true so that disposing the GZipStream, which writes its final
			// compressed block, does not also close the caller's output stream.
			using (var gzipStream = new GZipStream(output, CompressionMode.Compress, true))
			{
				await input.CopyToAsync(gzipStream);
			}

			// Rewinds output so the caller reads the compressed bytes from the start.
			output.Seek(0, SeekOrigin.Begin);
		}

		private static string GetPlatformStringFromType(PlatformType type)
		{
			switch (type)
			{
				case PlatformType.Apple:
					return "apns";
				case PlatformType.Google:
					return "gcm";
				default:
					// Any other enum value fails here, before RegisterDeviceAsync sends anything.
					throw new ArgumentOutOfRangeException("type", "The specified platform is not supported.");
			}
		}
	}
}
