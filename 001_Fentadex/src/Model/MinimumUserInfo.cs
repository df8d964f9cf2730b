using System;
using System.Diagnostics.CodeAnalysis;
using Prism.Mvvm;
using SQLite.Net.Attributes;
using Fentadex.Services.Application;

namespace Fentadex.Model
{
    /// <summary>
    /// Represents the minimum amount of information related to a user, used with signalr
    /// </summary>
    [Table("Users"), SuppressMessage("ReSharper", "MemberCanBePrivate.Global"), SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global"),
    SuppressMessage("ReSharper", "InconsistentlyNamedFields")]
    public class MinimumUserInfo : BindableBase
    {
        string id;
        string fullName;
        string email;
        string pictureUrl;
        DateTimeOffset? startedOn;
        string companyName;
        string companyId;
        DateTimeOffset? lockoutEnd;
        bool mustAgreeToTerms;

        /// <summary>
        /// Id is the primary key of the Users table, so storing a user with an existing Id refers
        /// to the same row.
        /// </summary>
        [Column(nameof(Id)), PrimaryKey]
        public string Id
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }

        [Column(nameof(FullName))]
        public string FullName
        {
            get { return fullName; }
            set { SetProperty(ref fullName, value); }
        }

        [Column(nameof(Email))]
        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        [Column(nameof(PictureUrl))]
        public string PictureUrl
        {
            get { return pictureUrl; }
            set
            {
                // A null value skips the host rewrite and clears the link.
                if (value != null)
                {
                    // We are returning a path to blob storage that might utilize the CDN.
                    // In the api this url has host address of the fentadex api as it does not know about the CDN
                    // we need to replace the host address with the host address for the CDN.
                    value = (new UriBuilder(value) { Host = "static-cdn.example" }).ToString();
                }
                SetProperty(ref pictureUrl, value);
            }
        }

        [Column(nameof(StartedOn))]
        public DateTimeOffset? StartedOn
        {
            get { return startedOn; }
            set { SetProperty(ref startedOn, value); }
        }

        [Column(nameof(CompanyName))]
        public string CompanyName
        {
            get { return companyName; }
            set { SetProperty(ref companyName, value); }
        }

        [Column(nameof(CompanyId))]
        public string CompanyId
        {
            get { return companyId; }
            set { SetProperty(ref companyId, value); }
        }


        [Column(nameof(LockoutEnd))]
        public DateTimeOffset? LockoutEnd
        {
            get { return lockoutEnd; }
            set { SetProperty(ref lockoutEnd, value); }
        }

        [Column(nameof(MustAgreeToTerms))]
        public bool MustAgreeToTerms
        {
            get { return mustAgreeToTerms; }
            set { SetProperty(ref mustAgreeToTerms, value); }
        }

        /// <summary>
        /// Returns "You" for the signed-in user. Otherwise it returns the full name with spaces
        /// swapped for non-breaking spaces, so the name does not wrap across lines. It returns null
        /// if FullName is null.
        /// </summary>
        public string GetFullNameOrYou()
        {
            return Id == FentadexApp.CurrentUserProvider.CurrentUser?.Id ? "You" : FullName?.Replace(" ", "\u00A0");
        }
    }
}
