// Stand-in for the SocialIntegration.Twitter plugin (outside library: PIN sign-in and posting to
// Twitter as coroutines). Sign-in is not rebuilt and nothing is sent: the token calls answer on the
// next frame with tokens made from their input (a hash), and a post is kept in API.posts and
// logged instead of being sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace SocialIntegration.Twitter
{
	public class RequestTokenResponse
	{
		public string Token;
		public string TokenSecret;
	}

	public class AccessTokenResponse
	{
		public string Token;
		public string TokenSecret;
		public string UserId;
		public string ScreenName;
	}

	public delegate void RequestTokenCallback(bool success, RequestTokenResponse response);
	public delegate void AccessTokenCallback(bool success, AccessTokenResponse response);
	public delegate void PostTweetCallback(bool success);

	public static class API
	{
		public class Post
		{
			public string text;
			public string screenName;
			/// <summary>"texture WxH", the encoded asset's length, or null.</summary>
			public string media;
		}

		/// <summary>Every post made, oldest first.</summary>
		public static readonly List<Post> posts = new List<Post>();
		/// <summary>The screen name that sign-in gives.</summary>
		public static string screenName = "player";
		/// <summary>How long (real seconds) a post stays in progress before it succeeds.</summary>
		public static float postSeconds = 3f;

		static string Hash(string text)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text ?? ""));
			return Convert.ToHexString(hash, 0, 12).ToLowerInvariant();
		}

		public static IEnumerator GetRequestToken(string consumerKey, string consumerSecret, RequestTokenCallback callback)
		{
			yield return null;
			bool success = !string.IsNullOrEmpty(consumerKey);
			callback(success, success ? new RequestTokenResponse { Token = Hash("request" + consumerKey), TokenSecret = Hash("requestSecret" + consumerSecret) } : null);
		}

		public static void OpenAuthorizationPage(string requestToken)
		{
			Debug.Log("Twitter stand-in: authorization page for " + requestToken + " (not opened; any PIN of digits is accepted)");
		}

		/// <summary>Succeeds for a request token and a PIN made of digits.</summary>
		public static IEnumerator GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string pin, AccessTokenCallback callback)
		{
			yield return null;
			bool success = !string.IsNullOrEmpty(requestToken) && !string.IsNullOrEmpty(pin);
			foreach (char c in pin ?? "")
				success &= char.IsDigit(c);
			AccessTokenResponse response = null;
			if (success)
			{
				response = new AccessTokenResponse
				{
					Token = Hash("access" + requestToken + pin),
					TokenSecret = Hash("accessSecret" + consumerSecret + pin),
					UserId = (BitConverter.ToUInt32(SHA256.HashData(Encoding.UTF8.GetBytes(screenName)), 0) % 1000000000u).ToString(),
					ScreenName = screenName
				};
			}
			callback(success, response);
		}

		public static IEnumerator PostTweet<TChecker>(string text, Texture2D texture, string consumerKey, string consumerSecret, AccessTokenResponse response, TChecker petitionChecker, PostTweetCallback callback)
		{
			return Posting(text, texture == null ? null : "texture " + texture.width + "x" + texture.height, response, petitionChecker, callback);
		}

		public static IEnumerator PostTweet<TChecker>(string text, string encodedAsset, string consumerKey, string consumerSecret, AccessTokenResponse response, TChecker petitionChecker, PostTweetCallback callback)
		{
			return Posting(text, encodedAsset == null ? null : "asset of " + encodedAsset.Length + " chars", response, petitionChecker, callback);
		}

		/// <summary>Answers whether the user is signed in; no list is fetched.</summary>
		public static IEnumerator GetFollowingUsers(string consumerKey, string consumerSecret, AccessTokenResponse response, PostTweetCallback callback)
		{
			yield return null;
			callback(SignedIn(response));
		}

		static bool SignedIn(AccessTokenResponse response)
		{
			return response != null && !string.IsNullOrEmpty(response.Token) && !string.IsNullOrEmpty(response.TokenSecret);
		}

		// The checker is the game's lemon.PetitionChecker<int>, which this project cannot name: its
		// public "state" field is set by the enum value's name.
		static void SetState(object petitionChecker, string state)
		{
			var field = petitionChecker == null ? null : petitionChecker.GetType().GetField("state");
			if (field != null)
				field.SetValue(petitionChecker, Enum.Parse(field.FieldType, state));
		}

		static IEnumerator Posting(string text, string media, AccessTokenResponse response, object petitionChecker, PostTweetCallback callback)
		{
			SetState(petitionChecker, "Processing");
			yield return new WaitForSecondsRealtime(postSeconds);
			bool success = SignedIn(response) && !string.IsNullOrEmpty(text);
			if (success)
			{
				posts.Add(new Post { text = text, screenName = response.ScreenName, media = media });
				Debug.Log("Twitter stand-in: kept post by @" + response.ScreenName + (media != null ? " with " + media : "") + ": " + text);
			}
			SetState(petitionChecker, success ? "Succeeded" : "Failed");
			callback(success);
		}
	}
}
