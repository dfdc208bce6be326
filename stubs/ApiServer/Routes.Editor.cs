// Stands in for the platform's REST API server: the back-office editor's routes (an item as its editor sees
// it, quick creation of a course or an article).
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;

namespace ApiServer
{
    public static partial class ApiServerApp
    {
        static partial void MapEditor(Action<string, string, Func<Call, Answer>> map)
        {
            map("GET", "content/{type}/{id:guid}", GetForEditor);
            map("POST", "content/QuickItem", CreateQuickItem);
        }

        /// <summary>
        /// One item by id. The editor asks for an item without "unpublished" and edits what it gets, so an
        /// administrator is given the latest version (saved but not yet published included); anyone else the
        /// published one, as with every other read.
        /// </summary>
        private static Answer GetForEditor(Call call)
        {
            View view = call.View;
            view.Unpublished |= call.Admin;
            DataEntity record = call.Store.Find(call.RouteGuid("id"));
            DataEntity content = record == null ? null : call.Store.Compose(record, view, view.Depth);
            return content == null ? NotFound() : Answer.Ok(content);
        }

        /// <summary>
        /// A course (with one lesson) or an article from a QuickItem: a section holding the introductory text and
        /// the file to open or download. Answers the quick item with the id of the new course or article.
        /// </summary>
        private static Answer CreateQuickItem(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            if (Json.Read(call.Body ?? string.Empty, typeof(DataEntity)) is not QuickItem item) { return Answer.Fail(400, "Post a quick item"); }
            if (string.IsNullOrWhiteSpace(item.Name)) { return Answer.Fail(400, "A name is required"); }
            if (item.File.Entity == null) { return Answer.Fail(400, "A file is required"); }

            var units = new List<UnitBase>
            {
                new SectionUnit { Name = "Introduction", SortOrder = 0 },
                new RichTextUnit { Name = "Introductory Text", Markup = item.IntroText, SortOrder = 1 },
                new FileAttachmentUnit { Name = "File", File = item.File, FileName = item.File.Entity.Filename, SortOrder = 2 }
            };

            EditableContent top;
            if (item.ItemType == typeof(Course))
            {
                top = new Course
                {
                    Name = item.Name, Excerpt = item.Excerpt, Description = item.Description, Category = item.Category,
                    Instructor = item.Instructor, Thumbnail = item.Thumbnail, CardThumbnail = item.CardThumbnail
                };
            }
            else if (item.ItemType == typeof(Article))
            {
                var article = new Article { Name = item.Name, Excerpt = item.Excerpt, Category = item.Category, Thumbnail = item.Thumbnail };
                article.Units.AddRange(units);
                top = article;
            }
            else { return Answer.Fail(400, "A quick item is a course or an article"); }

            var (code, message, record) = call.Store.Save(top, new SaveOptions(), call.User);
            if (code != 200) { return Answer.Fail(code, message); }
            if (top is Course)
            {
                var lesson = new Lesson { Name = item.Name };
                lesson.Units.AddRange(units);
                var completion = new CourseCompletionContent { Name = "Certificate of Completion" };
                completion.Units.Add(new CourseCompleteUnit { Name = "Certificate of Completion", ShowFinalScore = true });
                // Each is its own record under the course, as the editor saves them (the completion content published, as
                // CsContentSave posts a new course's).
                foreach (var (child, property) in new (EditableContent, string)[] { (lesson, "Children"), (completion, "CompletionContent") })
                {
                    var saved = call.Store.Save(child, new SaveOptions { ParentId = record.Id, ParentProperty = property, Relationship = RelationshipType.Self, Publish = child == completion }, call.User);
                    if (saved.Code != 200) { return Answer.Fail(saved.Code, saved.Message); }
                }
            }
            return Answer.Ok(new QuickItem { Id = record.Id, Name = item.Name, ItemType = item.ItemType, DateCreated = record.DateCreated, LastUpdated = record.LastUpdated });
        }
    }
}
