// The platform's model types, written from how their callers use them.
using System;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.User.Role;
using Garmerio.Core.Models;
using Newtonsoft.Json;

namespace Garmerio.API.Models.User
{
    /// <summary>A person: names, contact, avatar, password and roles.</summary>
    public class UserBase : DataEntity
    {
        [ListColumn("First Name", 1, Width = "1fr")]
        [TextField("First Name", 1, MaxLength = 100)]
        [Sortable("First Name", 1)]
        [ShortCode("{{FirstName}}", "First Name", 1)]
        public string FirstName { get; set; }

        [ListColumn("Last Name", 2, Width = "1fr")]
        [TextField("Last Name", 2, MaxLength = 100)]
        [Sortable("Last Name", 2)]
        [ShortCode("{{LastName}}", "Last Name", 2)]
        public string LastName { get; set; }

        [JsonIgnore]
        public string FullName => ((FirstName ?? string.Empty) + " " + (LastName ?? string.Empty)).Trim();

        [ListColumn("Email", 3, Width = "1.5fr")]
        [TextField("Email", 3, InputType = "email", Autocorrect = false, Spellcheck = false, ValidationPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$", ValidationText = "Enter a valid email address")]
        public string Email { get; set; }

        [TextField("Username", 4, Autocorrect = false, Spellcheck = false)]
        public string Username { get; set; }

        [TextField("Job Title", 5)]
        public string JobTitle { get; set; }

        [TextField("Location", 6)]
        public string Location { get; set; }

        [ImageField("Avatar", 7, RequiredAspectRatio = 1)]
        [SquareThumbnail]
        public PropertyItem<ContentImage> Avatar { get; set; } = new PropertyItem<ContentImage>();

        /// <summary>Sent to the server to set the password; never returned.</summary>
        public string Password { get; set; }

        /// <summary>Typed in the editor; moved into Password on save.</summary>
        [TextField("New Password", 9, InputType = "password", Autocomplete = false, Autocorrect = false, Spellcheck = false, SeparatorLabel = "Password")]
        public string NewPassword { get; set; }

        [CheckboxField("Email notifications", 10)]
        [IsContentSetting]
        public bool EmailNotifications { get; set; } = true;

        /// <summary>The person's roles (MemberRole for members, UserRole for administrators).</summary>
        public virtual PointerList<DataEntity> Roles { get; set; } = new PointerList<DataEntity>();

        public new UserBase Clone()
        {
            return (UserBase)base.Clone();
        }
    }

    /// <summary>A person on the platform.</summary>
    [MetaData("Administrator", "fal fa-user-shield")]
    [ListView("Administrators", "fal fa-user-shield")]
    [ListGrid(DefaultSortField = "LastName", SearchFields = "FirstName:2,LastName:2,Email:1,Username:1", ShowVersions = false, ShowDuplicate = false)]
    [ListItem]
    public class User : Garmerio.Core.Models.User
    {
        [CheckboxField("Super administrator", 11)]
        [AdminOnly]
        [IsContentSetting]
        public bool SuperAdmin { get; set; }

        [ContentPickerField("Roles", typeof(UserRole), SortOrder = 12)]
        [IsContentSetting]
        public override PointerList<DataEntity> Roles { get => base.Roles; set => base.Roles = value; }
    }

    /// <summary>A learner.</summary>
    [MetaData("Member", "fal fa-user")]
    [ListView("Members", "fal fa-user")]
    [ListGrid(DefaultSortField = "LastName", SearchFields = "FirstName:2,LastName:2,Email:1,Username:1", ShowVersions = false, ShowDuplicate = false)]
    [ListItem]
    public class Member : Garmerio.Core.Models.User, IDiscussable
    {
        [ContentPickerField("Teams", typeof(MemberRole), SortOrder = 12)]
        [IsContentSetting]
        public override PointerList<DataEntity> Roles { get => base.Roles; set => base.Roles = value; }

        /// <summary>The members of this member's private discussions.</summary>
        public Guid[] Members { get; set; }
        public int NumDirectPosts { get; set; }
        public int NumTotalPosts { get; set; }
    }
}

namespace Garmerio.API.Models.User
{
    /// <summary>A person asking to become a member; approving it creates the member.</summary>
    [MetaData("Membership Request", "fal fa-user-clock", DisplayNameInEditor = false)]
    [ListView("Membership Requests", "fal fa-user-clock")]
    [ListGrid(AllowNew = false, DefaultSortField = "DateCreated", DefaultSortAsc = false, SearchFields = "FirstName:2,LastName:2,Email:1", ShowVersions = false, ShowDuplicate = false)]
    public class MembershipRequest : DataEntity, IApprovable<Member>
    {
        [ListColumn("First Name", 1, Width = "1fr")]
        [TextField("First Name", 1, MaxLength = 100)]
        public string FirstName { get; set; }

        [ListColumn("Last Name", 2, Width = "1fr")]
        [TextField("Last Name", 2, MaxLength = 100)]
        public string LastName { get; set; }

        [ListColumn("Email", 3, Width = "1.5fr")]
        [TextField("Email", 3, InputType = "email")]
        public string Email { get; set; }

        [TextField("Job Title", 4)]
        public string JobTitle { get; set; }

        [TextField("Location", 5)]
        public string Location { get; set; }

        [TextField("Reason", 6, Rows = 3, AutoHeight = true, AllowEnter = true)]
        public string Reason { get; set; }

        /// <summary>The member this request becomes.</summary>
        public Member Approve()
        {
            return new Member
            {
                FirstName = FirstName,
                LastName = LastName,
                Email = Email,
                Username = Email,
                JobTitle = JobTitle,
                Location = Location
            };
        }
    }
}

namespace Garmerio.API.Models.User.Role
{
    /// <summary>A team of members; teams nest.</summary>
    [MetaData("Team", "fal fa-users")]
    [ListView("Teams", "fal fa-users")]
    [ListGrid(DefaultSortField = "Name", ShowVersions = false)]
    [ListItem]
    public class MemberRole : DataEntity
    {
        [ListColumn("Name", 1, Width = "1fr")]
        [TextField("Name", 1, MaxLength = 100)]
        public override string Name { get => base.Name; set => base.Name = value; }

        [ContentPickerField("Parent Team", typeof(MemberRole), SortOrder = 2, MaxItems = 1, ExcludeSelf = true)]
        public PointerItem<MemberRole> ParentRole { get; set; } = new PointerItem<MemberRole>();
    }

    /// <summary>A role of back-office users, with the teams it manages.</summary>
    [MetaData("Administrator Role", "fal fa-user-tag")]
    [ListView("Administrator Roles", "fal fa-user-tag")]
    [ListGrid(DefaultSortField = "Name", ShowVersions = false)]
    [ListItem]
    public class UserRole : DataEntity
    {
        [ListColumn("Name", 1, Width = "1fr")]
        [TextField("Name", 1, MaxLength = 100)]
        public override string Name { get => base.Name; set => base.Name = value; }

        [ListColumn("Administrator", 2, HorizontalAlign = "center")]
        [CheckboxField("Administrator", 2, Description = "Sees the administrator-only fields")]
        public bool Administrator { get; set; }

        [ContentPickerField("Teams", typeof(MemberRole), SortOrder = 3)]
        public PointerList<MemberRole> MemberRoles { get; set; } = new PointerList<MemberRole>();
    }
}
