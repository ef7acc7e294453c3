/*
 * Two Prism pub-sub events: one carries an admin-mode flag, the other an AccessControl value.
 */
using Prism.Events;

namespace LanvaVo.Services
{
    public class AdminModeEvent : PubSubEvent<bool>
    {
    }

    public class AccessControlEvent : PubSubEvent<AccessControl>
    {

    }
}
