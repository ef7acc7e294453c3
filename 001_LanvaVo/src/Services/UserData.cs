/*
 * Holds a user's identity, ticket and validity end, and raises a change notification on every
 * property set so that bound views update. The permission list is the only stored form of the
 * roles: Roles builds its text from it on each read and replaces it on each write. Clone copies
 * through Roles, which gives the copy a list of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LanvaVo.Services
{
    /// <summary>
    /// A user's record as the sign-in service keeps it. Roles is the ", "-joined form of Permissions;
    /// setting Roles replaces Permissions.
    /// </summary>
    public class UserData : NotifyPropertyChangedBase, ICloneable
    {
        private string _uuid;
        private string _name;
        private string _userId;
        private long _validUntil;
        private string _ticket;
        private List<string> _permissions = new List<string>();

        public string Uuid
        {
            get => _uuid;
            set { _uuid = value; NotifyChanged(); }
        }

        public string Name
        {
            get => _name;
            set { _name = value; NotifyChanged(); }
        }

        public string User_Id
        {
            get => _userId;
            set { _userId = value; NotifyChanged(); }
        }

        /// <summary>
        /// End of the ticket's validity in unix seconds; 0 when the service gave none.
        /// </summary>
        public long ValidUntil
        {
            get => _validUntil;
            set { _validUntil = value; NotifyChanged(); }
        }

        public string Ticket
        {
            get => _ticket;
            set { _ticket = value; NotifyChanged(); }
        }

        public string Roles
        {
            get => string.Join(", ", _permissions);
            set
            {
                // Splits on commas, trims each part and drops empty ones: " a, ,b " gives [a, b],
                // and null or "" gives an empty list.
                _permissions = (value ?? "").Split(',').Select(r => r.Trim()).Where(r => r.Length > 0).ToList();
                NotifyChanged();
                // Permissions has no setter, so its change is announced here by name.
                NotifyChanged(nameof(Permissions));
            }
        }

        /// <summary>
        /// Left out of JSON so that the permissions are written only once, as Roles.
        /// </summary>
        [JsonIgnore]
        public List<string> Permissions => _permissions;

        public object Clone()
        {
            // Setting Roles builds a new list, so changing one object's Permissions leaves the
            // other's unchanged.
            return new UserData
            {
                Uuid = Uuid,
                Name = Name,
                User_Id = User_Id,
                ValidUntil = ValidUntil,
                Ticket = Ticket,
                Roles = Roles
            };
        }
    }
}
