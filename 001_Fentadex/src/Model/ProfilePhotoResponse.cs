/*
 * Plain model holding the photo URL returned after a profile upload.
 */
using System;
namespace Fentadex.Model
{
	public class ProfilePhotoResponse
	{
		public ProfilePhotoResponse ()
		{
		}

    public String PhotoUrl { get; set; }
	}
}
