/*
 * Tests orders on their own. It covers the running order number kept in the data folder's state,
 * the round trip of OrderDetails through an Order, customer validation, merging partial details,
 * loading an order's items from JSON, and full copies. Each test uses a fresh DataFolder.
 * ValidDetails gives a customer that passes validation, and several tests start from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Communication.Model;
using Priveria.PhotoMill.Model.Orders;
using Xunit;

namespace PhotoMillShared.Tests
{
    public class OrderTests
    {
        private static OrderDetails ValidDetails()
        {
            return new OrderDetails { CustomerNameFirst = "Ann", CustomerNameLast = "Lee", CustomerEmail = "ann@example.com", CustomerPhone = "0123456789" };
        }

        [Fact]
        public void OrderNumbersFollowOnAfterTheStateIsReloaded()
        {
            using (var data = new DataFolder())
            {
                // GetNewOrderNumber must store the counter where a fresh ApplicationSettings reads
                // it: the reopened state gives PX10002, not PX10001 again.
                Assert.Equal("PX10001", data.Settings.State.GetNewOrderNumber());
                Assert.Equal("PX10002", data.Reopen().State.GetNewOrderNumber());
            }
        }

        [Fact]
        public void OrderDetailsSurviveARoundTripThroughAnOrder()
        {
            using (var data = new DataFolder())
            {
                var details = ValidDetails();
                details.OrderNumber = "PX10007";
                details.Password = "AB";

                var order = new Order(data.Settings, details);
                var result = order.GetOrderDetails();

                Assert.True(order.IsValid);
                // The identifier is the order number followed by the password: "PX10007" + "AB"
                // gives "PX10007AB".
                Assert.Equal("PX10007AB", result.Identifier);
                Assert.Equal(new[] { "PX10007", "AB", "Ann", "Lee", "ann@example.com", "0123456789" },
                    new[] { result.OrderNumber, result.Password, result.CustomerNameFirst, result.CustomerNameLast, result.CustomerEmail, result.CustomerPhone });
            }
        }

        [Theory]
        [InlineData("", "ann@example.com", "0123456789", "ValidationError.Contact.NameFirst.Empty")]
        [InlineData("Ann", "", "0123456789", "ValidationError.Contact.Email.Empty")]
        [InlineData("Ann", "ann.example.com", "0123456789", "ValidationError.Contact.Email.Invalid")]
        [InlineData("Ann", "ann@example.com", "123", "ValidationError.Contact.Phone.Invalid")]
        public void AnInvalidCustomerMakesTheOrderInvalid(string nameFirst, string email, string phone, string messageId)
        {
            using (var data = new DataFolder())
            {
                // No row sets a last name, yet only the three listed properties are asked for
                // errors, so each row must yield exactly one error among them. The ten-digit phone
                // passes where "123" fails.
                var details = new OrderDetails { CustomerNameFirst = nameFirst, CustomerEmail = email, CustomerPhone = phone };
                var order = new Order(data.Settings, details);

                var errors = new[] { "NameFirst", "Email", "Phone" }
                    .Select(order.Customer.GetValidationPropertyError).Where(error => error != null).ToArray();

                Assert.Equal(messageId, Assert.Single(errors).Id);
                Assert.False(order.IsValid);
                // A single bad field is enough for the order's own Customer error and for IsValid
                // to be false.
                Assert.Equal(MessageIds.OrderCustomerInvalid, order.GetValidationPropertyError("Customer").Id);
            }
        }

        [Fact]
        public void MergingDetailsKeepsTheFieldsTheDetailsLeaveEmpty()
        {
            using (var data = new DataFolder())
            {
                var order = new Order(data.Settings, ValidDetails());

                // These details set only the phone, and the fields they leave empty don't
                // overwrite the first name.
                order.SetOrderDetails(new OrderDetails { CustomerPhone = "9876543210" });

                Assert.Equal("Ann", order.Customer.NameFirst);
                Assert.Equal("9876543210", order.Customer.Phone);
            }
        }

        [Fact]
        public void AnOrderWithChosenImagesLoadsAndHandsItsItemsOn()
        {
            using (var data = new DataFolder())
            {
                var json = "{\"OrderNumberBase\":\"PX10001\",\"Items\":[{\"ImagesSelected\":[{\"EventImageCollectionId\":\"" + Guid.NewGuid() + "\",\"ImageName\":\"A1\"}]}]}";
                // The settings reach the deserialized Order through the StreamingContext's
                // additional object.
                var serializer = new JsonSerializer { Context = new StreamingContext(StreamingContextStates.Persistence, data.Settings) };
                var loaded = serializer.Deserialize<Order>(new JsonTextReader(new StringReader(json)));
                var order = new Order(data.Settings, ValidDetails());

                // Of the five flags only the last is set, and the test checks that the loaded
                // order's one item, with its one chosen image, arrives on the target order.
                order.ApplyDetails(loaded, false, false, false, false, true);

                Assert.Equal("A1", Assert.Single(Assert.Single(order.Items).ImagesSelected).ImageName);
            }
        }

        [Fact]
        public void AFullCopyHasItsOwnCustomer()
        {
            using (var data = new DataFolder())
            {
                var order = new Order(data.Settings, ValidDetails());

                // A full copy gets its own Customer: renaming the copy's customer leaves the
                // original as Ann, while both keep the same Identifier.
                var copy = order.Copy(Priveria.Extensions.System.CopyDepth.Full);
                copy.Customer.NameFirst = "Bea";

                Assert.Equal("Ann", order.Customer.NameFirst);
                Assert.Equal(order.Identifier, copy.Identifier);
            }
        }
    }
}
