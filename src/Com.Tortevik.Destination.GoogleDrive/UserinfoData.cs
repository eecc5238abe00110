using System;
using Google.Apis.Oauth2.v2.Data;

namespace Com.Tortevik.Destination.GoogleDrive
{
	/// <summary>
	/// The outcome of one userinfo request: the signed-in account's profile, or the error the
	/// request ended in.
	/// </summary>
	internal class UserinfoData
	{
		internal Userinfo Userinfo { get; set; }

		internal Exception Error { get; set; }
	}
}
