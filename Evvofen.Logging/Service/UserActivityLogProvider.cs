/*
 * Returns every event from the user activity log within the given number of minutes as a JSON
 * list, each one built by UserActivityEvent.Builder.
 */
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;

namespace Evvofen.Logging.Service
{
    class UserActivityLogProvider
    {
        // Basic Query String to look at the Audio UserActivity
        private readonly string queryStringFormat = @"
<QueryList>
  <Query Id='0'>
    <Select Path='evvofenaudio-en54-UserActivity/Operational'>
        *[System[TimeCreated[timediff(@SystemTime) &lt;= {0}]]]
    </Select>
  </Query>
</QueryList>";

        public Stream GetUserActivity(int minutes, bool compress)
        {
            var userActivityCollection = new List<UserActivityEvent>(100);
            long timestampMS = minutes * 60L * 1000;
            using (var eventEnumerator = new EventEnumerator<UserActivityEvent>(string.Format(queryStringFormat, timestampMS), new EventEnumerator<UserActivityEvent>.EventBuilder(UserActivityEvent.Builder)))
            {
                while (eventEnumerator.MoveNext()) { userActivityCollection.Add(eventEnumerator.Current); }
            }

            return new JsonStreamResponse<UserActivityEvent>(userActivityCollection, compress);
        }
    }
}
