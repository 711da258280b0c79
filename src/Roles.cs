/*
 * Models role membership as serializable collections: a Roles list holds named Role entries, and
 * each Role owns a RoleMembers list of abstract RoleMember items, where RoleUser carries an
 * account and RoleEmail an address. Roles.AddUser finds or creates the role by name and then hands
 * off to Role.AddUser, so callers never need to create a role first. The KnownType attributes let
 * the data contract serializer accept derived member types where the declared type is the base.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace BELLAREN.Api
{
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(Role))]
    [KnownType(typeof(RoleMembers))]
    [KnownType(typeof(RoleMember))]
    [KnownType(typeof(RoleUser))]
    [KnownType(typeof(RoleEmail))]
    public class Roles : ObservableCollection<Role> { 
        public Roles() : base(){ 
            
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name; the first match wins and null means no such
        /// role.
        /// </summary>
        public Role GetRole(string role){
            foreach(var r in this){
                if (r.Name == role)
                    return r;
            }
            return null;
        }

        /// <summary>
        /// Creating the role on a miss means this never returns null; calling it twice with the
        /// same account gives two separate RoleUser entries.
        /// </summary>
        public RoleUser AddUser(string role, string account){
            var r = GetRole(role);
            if (r == null){
                r = new Role() { Name = role };
                Add(r);
            }
            return r.AddUser(account);
        }

    }

    [DataContract(Namespace = "")]
    [KnownType(typeof(RoleMembers))]
    public class Role{
        private string name = "";
        private RoleMembers members = new RoleMembers();

        internal Role() : base() { }

        public Role(string rolename){ 
            this.Name = rolename;
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }

        [DataMember]
        public RoleMembers Members
        {
            get { return members; }
            internal set { members = value; }
        }

        /// <summary>
        /// There is no duplicate check, so each call appends a new member even if the account is
        /// already present.
        /// </summary>
        public RoleUser AddUser(string account){
            var u = new RoleUser() { Account = account };
            Members.Add(u);
            return u;
        }

        /// <summary>
        /// Matches are gathered first and removed afterwards, because removing from Members inside
        /// the foreach would invalidate its enumerator. Every RoleUser with the account is removed,
        /// and RoleEmail members are skipped.
        /// </summary>
        public void RemoveUser(string account){
            var userstoremove = new List<RoleUser>();
            foreach (var rm in Members){
                var ru = rm as RoleUser;
                if (ru != null)
                    if (ru.Account == account)
                        userstoremove.Add(ru);
            }
            foreach (var ru in userstoremove){
                Members.Remove(ru);
            }
        }
    }

    [DataContract(Namespace = "")]
    public abstract class RoleMember { 
        internal RoleMember(){
        }
    }

    [DataContract(Namespace = "")]
    [KnownType(typeof(RoleMember))]
    public class RoleUser : RoleMember {
        private string account ="";

        internal RoleUser() : base() { }

        [DataMember]
        public string Account
        {
            get { return account; }
            internal set { account = value; }
        }
    }

    [DataContract(Namespace = "")]
    [KnownType(typeof(RoleMember))]
    public class RoleEmail : RoleMember{
        private string email = "";

        public RoleEmail(string emailadress) : base() 
        { 
            Email = emailadress;
        }

        [DataMember]
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
    }

    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(RoleUser))]
    [KnownType(typeof(RoleMember))]    
    public class RoleMembers : ObservableCollection<RoleMember> { 
        public RoleMembers() : base(){ 
            
        }
    }
    
}
