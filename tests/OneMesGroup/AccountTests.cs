/*
 * Checks the account Service's password proofs and tickets, and the business Service's paging of
 * delivery details, against the mes_group source that the constructor prepares before every test.
 * Each test gives its user name or branch a random suffix, so rows left by earlier runs do not
 * collide with the rows it makes.
 */
using System;
using System.Linq;
using Apewer;
using One;
using One.MesGroup.Account;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Classes in one xUnit collection never run in parallel with each other, which matters because
    /// each constructor calls the static OneProgram.Initialize.
    /// </summary>
    [Collection("OneProgram")]
    public class AccountTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every test; the
        /// mes_group source is disposed as soon as InitMesGroup has prepared it.
        /// </summary>
        public AccountTests()
        {
            OneProgram.Initialize("One/One.json");
            using (var mesGroup = OneProgram.GetSource("mes_group")) OneSources.InitMesGroup(mesGroup);
        }

        [Fact]
        public void LoginChecksTheStoredProof()
        {
            // The "N" format writes the Guid as 32 hex digits with no hyphens; 12 of them after
            // "t" make a 13-character name.
            var name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            using (var service = new Service())
            {
                var user = service.RegisterByUserPass(name, "secret-1", 1, null, "Tester", "", "", "test");

                // The proof keeps the name and a salted hash, never the password.
                var proof = service.ListUserProof(user.Key)[0];
                Assert.Equal(name, proof.Name);
                Assert.NotEqual("secret-1", proof.Value);
                // A second user with the same password must get a different proof value, so the
                // stored hash cannot depend on the password alone.
                Assert.NotEqual(proof.Value, service.ListUserProof(service.RegisterByUserPass(name + "b", "secret-1", 1, null, "Other", "", "", "test").Key)[0].Value);

                // The name is upper-cased here, so the login has to match names without regard to
                // case.
                var ticket = service.Login(name.ToUpper(), "secret-1", null, null);
                Assert.Equal(user.Key, ticket.User);
                Assert.Equal(user.Key, service.GetTicket(ticket.Key).User);

                // Assert.Throws accepts exactly Exception and not a subclass, so a wrong password
                // must raise that very type.
                Assert.Throws<Exception>(() => service.Login(name, "secret-2", null, null));
                // Registering a name that is already taken must fail with exactly
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => service.RegisterByUserPass(name, "other", 1, null, "Again", "", "", "test"));

                // A new password replaces the proof and ends the tickets issued from it.
                Assert.Null(service.ChangePassword(name, "secret-1", "secret-2"));
                Assert.Null(service.GetTicket(ticket.Key));
                Assert.Throws<Exception>(() => service.Login(name, "secret-1", null, null));
                Assert.Equal(user.Key, service.Login(name, "secret-2", null, null).User);
            }
        }

        [Fact]
        public void DeliveryDetailsPageOnPastRowsOfTheLastTimestamp()
        {
            var branch = "b" + Guid.NewGuid().ToString("N").Substring(0, 12);
            using (var business = new One.MesGroup.Business.Service())
            {
                Assert.True(string.IsNullOrEmpty(business.Source.Initialize(typeof(OADeliveryOrdDetail))));
                // Three rows of one update time; a page of two ends among them.
                for (var i = 0; i < 3; i++)
                    Assert.True(string.IsNullOrEmpty(business.Source.Insert(new OADeliveryOrdDetail { OnlyNumber = "L" + i, contract_party_branch = branch, Flag = 1, Created = "2026-12-17 08:00:00", Updated = "2026-12-17 08:00:00" })));
                // The page starts one second before the rows' shared time and holds at most 2
                // rows, so it returns two of the three.
                var first = business.GetDeliveryOrdDetailByAddress(branch, ClockUtility.Parse("2026-12-17 07:59:59").Value.Stamp(), 2);
                // The next page starts from the stamp of the last row read, which is also the
                // stamp of the row not yet read.
                var next = business.GetDeliveryOrdDetailByAddress(branch, ClockUtility.Parse(first[1].Updated).Value.Stamp(), 2);
                // Duplicates are removed before counting, so a row returned on both pages passes,
                // but a skipped row leaves fewer than 3 numbers.
                Assert.Equal(3, first.Concat(next).Select(x => x.OnlyNumber).Distinct().Count());
            }
        }
    }
}
