/*
 * Checks, with no server running, the rules the client library relies on. It covers how a Session
 * derives its two service URLs from a base path and how ServiceResult packs values and errors for
 * transport and rejects a foreign type tag. It also covers how attribute values render nested
 * lists and dictionaries as text, and how Roles adds and removes user members.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace BELLAREN.Api.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, where no server is needed.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The bare base, the base with a trailing slash and the full service address must all
        /// yield the same two URLs, so the path has to be reduced to the base before a service file
        /// name is added.
        /// </summary>
        [Theory]
        [InlineData("http://127.0.0.1:8090/portal")]
        [InlineData("http://127.0.0.1:8090/portal/")]
        [InlineData("http://127.0.0.1:8090/portal/BELLAREN.Api.asmx")]
        public void ServiceUrlsAreBuiltOnTheBasePath(string path)
        {
            var s = new Session(path, "alice", "secret");
            Assert.Equal("http://127.0.0.1:8090/portal/BELLAREN.Api.asmx", s.GetServiceUrl());
            Assert.Equal("http://127.0.0.1:8090/portal/BELLAREN.Api.Ntlm.asmx", s.GetNtlmServiceUrl());
        }

        [Fact]
        public void ServiceResultTransport()
        {
            // A string gains a "<string>" tag in front of its text, while the int 5 comes back
            // from WrapObject unchanged.
            Assert.Equal("<string>abc", ServiceResult.WrapObject("abc"));
            Assert.Equal("abc", ServiceResult.FromTransport(ServiceResult.WrapObject("abc")).ReturnValue);
            Assert.Equal(5, ServiceResult.WrapObject(5));
            Guid id = Guid.NewGuid();
            Assert.Equal(id, ServiceResult.FromTransport(new ServiceResult(id).ToTransport()).ReturnValue);

            // An error result keeps its flag and message through ToTransport and FromTransport.
            ServiceResult error = ServiceResult.FromTransport(new ServiceResult(new ServiceError("boom")).ToTransport());
            Assert.True(error.Error);
            Assert.Equal("boom", error.ErrorMessage);

            // A wrapped List<string> is put behind a FileInfo tag, so its tag doesn't match its
            // content. UnwrapObject must throw, while FromTransport turns the same text into an
            // error result instead.
            string foreign = "<System.IO.FileInfo>" + ServiceResult.WrapObject(new List<string>(), typeof(List<string>));
            Assert.Contains("Parameter type error", Assert.Throws<Exception>(() => ServiceResult.UnwrapObject(foreign)).Message);
            Assert.True(ServiceResult.FromTransport(foreign).Error);
        }

        [Fact]
        public void AttributeToStringRendersListsAndDictionaries()
        {
            var attributes = new ProcessInstanceAttributes();
            attributes.SetValue("list", new List<object>() { "a", 1, new Dictionary<string, object>() { { "k", "v" } } });
            attributes.SetValue("dictionary", new Dictionary<string, object>() { { "a", 1 }, { "b", new List<object>() { "x", "y" } } });
            // Items join with "\n" and a nested dictionary renders as "key: value". The list under
            // "b" renders as "x\ny" without indentation, giving "b: x\ny".
            Assert.Equal("a\n1\nk: v", attributes.Get("list").ToString());
            Assert.Equal("a: 1\nb: x\ny", attributes.Get("dictionary").ToString());
        }

        [Fact]
        public void AddUserCreatesTheRoleAndRemoveUserRemovesEveryEntryOfTheAccount()
        {
            var roles = new Roles();
            // Adding alice twice and then bob must leave a single "Buyer" role.
            roles.AddUser("Buyer", "alice");
            roles.AddUser("Buyer", "alice");
            roles.AddUser("Buyer", "bob");
            Role buyer = Assert.Single(roles);
            buyer.Members.Add(new RoleEmail("buyers@example.org"));
            // Both alice entries must go: only bob and the email member remain, with bob first.
            buyer.RemoveUser("alice");
            Assert.Equal(2, buyer.Members.Count);
            Assert.Equal("bob", Assert.IsType<RoleUser>(buyer.Members[0]).Account);
        }
    }
}
