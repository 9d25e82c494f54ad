// A stand-in for the GroupWise admin library (AdminTypeLibrary), which belongs to a host these
// machines lack. It holds only the members that modGWDLI calls.
//
// A domain is a folder holding domain.txt, a plain text file with one entry a line:
//   domain NAME    the domain's name
//   user NAME      a user
//   list NAME      a distribution list
//     NAME         an indented line: a member (a user or a list) of the list above it
// Commit and Delete write the file back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace AdminTypeLibrary
{
    [ProgId("NovellGroupWareAdmin")]
    public class System
    {
        public Domain ConnectedDomain;
        public Users Users;
        public DistributionLists DistributionLists;

        public void Connect(string DomainPath)
        {
            ConnectedDomain = new Domain(Path.Combine(DomainPath, "domain.txt"));
            Users = ConnectedDomain.Users;
            DistributionLists = ConnectedDomain.DistributionLists;
        }
    }

    public class Domain
    {
        public string Name = "";
        internal Users Users = new Users();
        internal DistributionLists DistributionLists = new DistributionLists();
        private string FileName;

        internal Domain(string FileName)
        {
            this.FileName = FileName;
            DistributionList tempList = null;
            List<KeyValuePair<DLMembers, string>> memberNames = new List<KeyValuePair<DLMembers, string>>();
            foreach (string iLine in File.ReadAllLines(FileName))
            {
                string tmpLine = iLine.Trim();
                if (tmpLine == "")
                {
                    continue;
                }
                string[] Fields = tmpLine.Split(new char[] { ' ' }, 2);
                if (char.IsWhiteSpace(iLine[0]))
                {
                    memberNames.Add(new KeyValuePair<DLMembers, string>(tempList.Membership, tmpLine));
                }
                else if (Fields[0] == "domain")
                {
                    Name = Fields[1];
                }
                else if (Fields[0] == "user")
                {
                    Users.Items.Add(new User { Name = Fields[1] });
                }
                else if (Fields[0] == "list")
                {
                    tempList = new DistributionList { Name = Fields[1] };
                    tempList.Membership = new DLMembers { Domain = this };
                    DistributionLists.Items.Add(tempList);
                }
                else
                {
                    throw new Exception("Bad line in " + FileName + ": " + iLine);
                }
            }

            // Members are found once every user and list is read, so a list may hold a later one.
            foreach (KeyValuePair<DLMembers, string> memberName in memberNames)
            {
                AdminObject tempObj = Users.Items.Find(u => u.Name == memberName.Value);
                memberName.Key.Objects.Add(tempObj ?? DistributionLists.ItemByDN(memberName.Value, null));
            }
        }

        internal void Save()
        {
            List<string> Lines = new List<string>();
            Lines.Add("domain " + Name);
            foreach (User tempUser in Users.Items)
            {
                Lines.Add("user " + tempUser.Name);
            }
            foreach (DistributionList tempList in DistributionLists.Items)
            {
                Lines.Add("list " + tempList.Name);
                foreach (AdminObject tempObj in tempList.Membership.Objects)
                {
                    Lines.Add("  " + tempObj.Name);
                }
            }
            File.WriteAllLines(FileName, Lines);
        }
    }

    public class AdminObject
    {
        public string Name;
    }

    public class User : AdminObject
    {
    }

    public class DistributionList : AdminObject
    {
        public DLMembers Membership;
    }

    public class Users
    {
        internal List<User> Items = new List<User>();

        public User ItemByDN(string DN, object Parm)
        {
            User tempUser = Items.Find(u => u.Name == DN);
            if (tempUser == null)
            {
                throw new Exception("User not found");
            }
            return tempUser;
        }
    }

    public class DistributionLists
    {
        internal List<DistributionList> Items = new List<DistributionList>();

        public DistributionList ItemByDN(string DN, object Parm)
        {
            DistributionList tempList = Items.Find(d => d.Name == DN);
            if (tempList == null)
            {
                throw new Exception("Distribution list not found");
            }
            return tempList;
        }
    }

    public class DLMembers
    {
        internal Domain Domain;
        internal List<AdminObject> Objects = new List<AdminObject>();

        public DLMember Add(AdminObject Obj, object Parm1, object Parm2)
        {
            if (Objects.Contains(Obj))
            {
                throw new Exception("Error adding object to DLMembers collection");
            }
            return new DLMember { Members = this, Obj = Obj };
        }

        public DLMember Item(object Obj, object Parm)
        {
            if (!Objects.Contains((AdminObject)Obj))
            {
                throw new Exception("Object is not a member of the distribution list");
            }
            return new DLMember { Members = this, Obj = (AdminObject)Obj };
        }
    }

    public class DLMember
    {
        internal DLMembers Members;
        internal AdminObject Obj;

        public void Commit()
        {
            Members.Objects.Add(Obj);
            Members.Domain.Save();
        }

        public void Delete()
        {
            Members.Objects.Remove(Obj);
            Members.Domain.Save();
        }
    }
}
