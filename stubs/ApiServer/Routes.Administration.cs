// Stands in for the platform's REST API server: the back office's administration. Assigning and unassigning
// courses, articles and collections to members and teams (kept as Assignment records, one a member and item),
// sending notifications (each recipient gets a UserNotification), and the dashboard's numbers: the platform's
// totals and the activity counts per day, week or month, each computed from the store.
using System.Globalization;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Notifications;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.Core.Models;
using Admin = Garmerio.API.Models.User.User;

namespace ApiServer
{
    public static partial class ApiServerApp
    {
        static partial void MapAdministration(Action<string, string, Func<Call, Answer>> map)
        {
            map("POST", "assign", Assign);
            map("POST", "content/Notification/{id?}/{rootId?}", SendNotification);
            map("GET", "statistics", Statistics);
            map("GET", "activity", Activity);
        }

        // ------------------------------------------------------------ assignments

        /// <summary>The members named and the members of the teams named (or of a team nested in one), each once.</summary>
        private static List<Member> MembersOf(Store store, IEnumerable<DataEntity> members, IEnumerable<DataEntity> roles)
        {
            var memberIds = members.Select(m => m?.Id).Where(id => id.HasValue).ToHashSet();
            var roleIds = roles.Select(r => r?.Id).Where(id => id.HasValue).ToHashSet();
            for (bool grew = true; grew;)
            {
                var nested = store.All.OfType<MemberRole>().Where(t => !roleIds.Contains(t.Id) && roleIds.Contains(t.ParentRole.Entity?.Id)).Select(t => t.Id).ToList();
                roleIds.UnionWith(nested);
                grew = nested.Count > 0;
            }
            return store.Users.OfType<Member>().Where(m => memberIds.Contains(m.Id) || m.Roles.Any(r => roleIds.Contains(r?.Id))).ToList();
        }

        /// <summary>One item to assign: a course or article, and the collection it came in, if any, with its place there.</summary>
        private record AssignedItem(DataEntity Item, Collection Collection, int SortOrder);

        /// <summary>The courses and articles named, then each collection's courses and articles.</summary>
        private static List<AssignedItem> ItemsOf(Store store, AssignItems request)
        {
            var items = request.Courses.Cast<DataEntity>().Concat(request.Articles)
                .Select(i => store.Find(i?.Id)).Where(i => i is Course || i is Article)
                .Select(i => new AssignedItem(i, null, 0)).ToList();
            foreach (Collection collection in request.Collections.Select(c => store.Find(c?.Id)).OfType<Collection>())
            {
                var held = collection.Courses.Cast<DataEntity>().Concat(collection.Articles).Select(i => store.Find(i?.Id)).Where(i => i != null).ToList();
                items.AddRange(held.Select((item, index) => new AssignedItem(item, collection, index)));
            }
            return items;
        }

        /// <summary>
        /// Assigns each item to each member (the members named and those of the teams named): a new Assignment, or the
        /// member's assignment of that item (from the same collection) given the new dates. It begins at the start date
        /// (its DateCreated) and is due the days to complete after it, or never. Unassign removes the members'
        /// assignments of the items named and of the collections named.
        /// </summary>
        private static Answer Assign(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            if (Json.Read(call.Body ?? string.Empty, typeof(DataEntity)) is not AssignItems request) { return Answer.Fail(400, "Post the items to assign"); }
            List<Member> members = MembersOf(call.Store, request.Members, request.MemberRoles);
            if (request.Members.Count == 0 && request.MemberRoles.Count == 0) { return Answer.Fail(400, "Select at least one member or team"); }
            List<AssignedItem> items = ItemsOf(call.Store, request);
            if (items.Count == 0) { return Answer.Fail(400, "Select at least one collection or item to assign"); }

            var assignments = call.Store.All.OfType<Assignment>().ToList();
            var result = new EntityList<Assignment>();
            if (request.Unassign)
            {
                var itemIds = request.Courses.Cast<DataEntity>().Concat(request.Articles).Select(i => i?.Id).ToHashSet();
                var collectionIds = request.Collections.Select(c => c?.Id).ToHashSet();
                foreach (Assignment assignment in assignments.Where(a => members.Any(m => m.Id == a.MemberId) &&
                    (itemIds.Contains(a.CourseId ?? a.ArticleId) || (a.CollectionId.HasValue && collectionIds.Contains(a.CollectionId)))))
                {
                    call.Store.Delete(assignment.Id.Value);
                    result.Add(assignment);
                }
                return Answer.Ok(result);
            }

            DateTime start = request.StartDate ?? DateTime.UtcNow;
            DateTime? due = request.DaysToComplete.HasValue ? start.AddDays(request.DaysToComplete.Value) : null;
            foreach (Member member in members)
            {
                foreach (AssignedItem assigned in items)
                {
                    Assignment assignment = assignments.FirstOrDefault(a => a.MemberId == member.Id && (a.CourseId ?? a.ArticleId) == assigned.Item.Id && a.CollectionId == assigned.Collection?.Id)
                        ?? new Assignment
                        {
                            MemberId = member.Id,
                            CourseId = assigned.Item is Course ? assigned.Item.Id : null,
                            CourseName = assigned.Item is Course ? assigned.Item.Name : null,
                            ArticleId = assigned.Item is Article ? assigned.Item.Id : null,
                            ArticleName = assigned.Item is Article ? assigned.Item.Name : null,
                            ItemName = assigned.Item.Name,
                            Name = assigned.Item.Name,
                            CollectionId = assigned.Collection?.Id,
                            CollectionName = assigned.Collection?.Name,
                            CollectionSubtitle = assigned.Collection?.Description,
                            SortOrder = assigned.SortOrder
                        };
                    var item = (DataEntity)Activator.CreateInstance(assigned.Item.GetType());
                    item.Id = assigned.Item.Id;
                    item.Name = assigned.Item.Name;
                    assignment.Item = item;
                    assignment.DateCreated = start;
                    assignment.DueDate = due;
                    var (code, message, record) = call.Store.Save(assignment, new SaveOptions(), call.User);
                    if (code != 200) { return Answer.Fail(code, message); }
                    result.Add((Assignment)record);
                }
            }
            return Answer.Ok(result);
        }

        // ------------------------------------------------------------ notifications

        /// <summary>
        /// Saves the notification and sends it: it is published, and each recipient (the members and administrators
        /// named, and those of the teams and administrator roles named) who has no copy of it yet gets one, unread.
        /// </summary>
        private static Answer SendNotification(Call call)
        {
            Answer saved = Save(call);
            if (saved.Code != 200 || saved.Result is not Notification notification) { return saved; }
            call.Store.SetPublished(notification.Id.Value, true);

            var roleIds = notification.UserRoles.Select(r => r?.Id).Where(id => id.HasValue).ToHashSet();
            var userIds = notification.Users.Select(u => u?.Id).ToHashSet();
            IEnumerable<UserBase> recipients = MembersOf(call.Store, notification.Members, notification.MemberRoles)
                .Concat<UserBase>(call.Store.Users.OfType<Admin>().Where(a => userIds.Contains(a.Id) || a.Roles.Any(r => roleIds.Contains(r?.Id))));
            var sent = call.Store.All.OfType<UserNotification>().Where(u => u.Notification.Entity?.Id == notification.Id).Select(u => u.UserId).ToHashSet();
            foreach (UserBase recipient in recipients.Where(r => !sent.Contains(r.Id)))
            {
                var copy = new UserNotification
                {
                    Notification = new PointerItem<Notification>(new Notification { Id = notification.Id, Name = notification.Name }),
                    UserId = recipient.Id,
                    Title = notification.Title,
                    Message = notification.Message,
                    RelatedItem = notification.RelatedItem,
                    Name = notification.Title
                };
                var (code, message, _) = call.Store.Save(copy, new SaveOptions(), call.User);
                if (code != 200) { return Answer.Fail(code, message); }
                sent.Add(recipient.Id);
            }
            return Answer.Ok(call.Store.Compose(call.Store.Find(notification.Id), call.Latest, call.View.Depth));
        }

        // ------------------------------------------------------------ the dashboard's numbers

        /// <summary>The courses (all, and those published), the members and the administrators.</summary>
        private static Answer Statistics(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            var courses = call.Store.All.OfType<Course>().ToList();
            return Answer.Ok(new Stats
            {
                NumCourses = courses.Count,
                NumPublishedCourses = courses.Count(c => c.Published),
                NumMembers = call.Store.Users.OfType<Member>().Count(),
                NumUsers = call.Store.Users.OfType<Admin>().Count()
            });
        }

        /// <summary>
        /// The activity log's records of the types asked for (on entities of the type asked for, by the user asked for),
        /// counted per day, week or month from start to end. The times are the caller's: start and end carry its
        /// offset, and each period is keyed by its first day there. The log is the records named ActivityLog (its Type,
        /// EntityId and UserId, saved when a member's activity is logged), read by name.
        /// </summary>
        private static Answer Activity(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            if (!DateTimeOffset.TryParse(call.Q("start"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset start) ||
                !DateTimeOffset.TryParse(call.Q("end"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset end)) { return Answer.Fail(400, "A start and an end are required"); }
            var types = (call.Q("types") ?? string.Empty).Split(',').Select(t => int.TryParse(t, out int type) ? type : (int?)null).Where(t => t.HasValue).ToHashSet();
            ActivityInterval interval = Enum.TryParse(call.Q("interval"), true, out ActivityInterval i) ? i : ActivityInterval.Day;
            Type entityType = Store.FindType(call.Q("entitytype"));
            Guid? userId = call.QGuid("userid");

            DateTime Next(DateTime from) => interval == ActivityInterval.Month ? from.AddMonths(1) : from.AddDays(interval == ActivityInterval.Week ? 7 : 1);
            var result = new ActivityResult();
            for (DateTime period = start.DateTime; period <= end.DateTime && result.Counts.Count < 1000; period = Next(period))
            {
                result.Counts[DateTime.SpecifyKind(period, DateTimeKind.Unspecified)] = 0;
            }
            var periods = result.Counts.Keys.ToList();
            foreach (DataEntity log in call.Store.All.Where(r => r.GetType().Name == "ActivityLog" && r.DateCreated.HasValue))
            {
                if (!types.Contains(Lists.Value(log, "Type") as int?)) { continue; }
                if (userId.HasValue && Lists.Value(log, "UserId") as Guid? != userId) { continue; }
                if (entityType != null && !entityType.IsInstanceOfType(call.Store.Find(Lists.Value(log, "EntityId") as Guid?))) { continue; }
                DateTime at = DateTime.SpecifyKind(log.DateCreated.Value, DateTimeKind.Utc) + start.Offset;
                int index = periods.FindLastIndex(p => p <= at);
                if (index >= 0 && at <= end.DateTime) { result.Counts[periods[index]]++; }
            }
            return Answer.Ok(result);
        }
    }
}
