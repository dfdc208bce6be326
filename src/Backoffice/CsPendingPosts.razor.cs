using Garmerio.API.Models.Community;
using Microsoft.AspNetCore.Components;
namespace Garmerio.Components.Backoffice
{
    public partial class CsPendingPosts
    {

    }
}
