/*
 * Wraps a social user built from a data dictionary as a friend entry.
 */
using System.Collections.Generic;

namespace Norveren.Social
{
    public class Friend : SocialUser
    {
        public Friend (Dictionary<string, object> data) : base (data) {}
    }
}
