/*
 * Plain data holder pairing a link Url with its Title.
 */
namespace Garmerio.Models
{
    public class BackLink
    {
        public string Url { get; set; }
        public string Title { get; set; }
    }

}
