/*
 * Drives the hub's sign-in, sign-out and connection-ownership rules through the HubHost helpers:
 * Call runs a hub method as a given connection id, and ClientCall fetches the named message pushed
 * to that connection so its Arguments can be checked. Each test takes a fresh Guid or a SignIn id,
 * because sign-in state is kept per id in the static CommonStorage shared by all tests.
 */
using System;
using System.Globalization;
using Core.Managment;
using Engine;
using SignalRWindowsService.Common;
using Telvanor.StreletzIntegral.Api.Types;
using Xunit;
using static Tests.SignalRWindowsServiceTests.HubHost;

namespace Tests.SignalRWindowsServiceTests
{
    public class SignInTests
    {
        [Fact]
        public void AuthenticateAndGetClientData_RightPassword_SignsInLowercasesEventsAndTellsClient()
        {
            var id = Guid.NewGuid().ToString();
            var credentials = new Credentials { UserLogin = "operator", UserPassword = "operator1", AllowedToBrodcastEvents = new[] { "Alarm", "GeoData" } };

            var result = Call(id, hub => hub.AuthenticateAndGetClientData(credentials));

            Assert.Equal("operator", result.UserName);
            Assert.Equal("admin", result.UserRole);
            Assert.Null(result.NotAuthenticated);
            // The hub lowercases the event names in the very array it was given, so "Alarm"
            // becomes "alarm" in the caller's credentials.
            Assert.Equal(new[] { "alarm", "geodata" }, credentials.AllowedToBrodcastEvents);
            Assert.True(CommonStorage.IsAutheniticatedForEvents(id));
            // Assert.Same proves the returned reply and the one pushed to the client are one
            // object.
            Assert.Same(result, ClientCall(id, "getAccessInfo").Arguments[0]);
            // Parsing with the invariant culture and comparing against UtcNow within one minute
            // shows the hub reports UTC time.
            var time = DateTime.Parse(Call(id, hub => hub.GetServerTime(id)), CultureInfo.InvariantCulture);
            Assert.True(Math.Abs((time - DateTime.UtcNow).TotalMinutes) < 1);
            Assert.NotNull(ClientCall(id, "getCurrentServerTime"));
        }

        [Fact]
        public void AuthenticateAndGetClientData_WrongPassword_IsRefusedAndGetsNoData()
        {
            var id = Guid.NewGuid().ToString();

            var result = Call(id, hub => hub.AuthenticateAndGetClientData(new Credentials { UserLogin = "operator", UserPassword = "operator2" }));

            Assert.Null(result.UserName);
            Assert.NotNull(result.NotAuthenticated);
            Assert.Same(result, ClientCall(id, "getAccessInfo").Arguments[0]);
            Assert.False(CommonStorage.IsAutheniticatedForEvents(id));
            // A refused connection gets null geo devices and a NoRights error code for events
            // instead of an exception.
            Assert.Null(Call(id, hub => hub.GetAllGeoDevices(id)));
            Assert.Equal(GetEventsErrorCodes.NoRights, Call(id, hub => hub.GetEvents(id)).ErrorCode);
        }

        [Fact]
        public void AuthenticateAndGetClientData_CyrillicPassword_OnlyThatPasswordSignsIn()
        {
            // Gives the model user with this fixed Guid a temporary Cyrillic login and password
            // hash; finally clears both so later tests see the user without them.
            var user = (HWUser)ApplicationManager.Instance.Model.Find(new Guid("00000000-0000-0000-0000-000000000091")).Info;
            user.Login = "администратор";
            user.WebPassword = "9b8aeb07feefe31d3f6014d2681b221f0ae0f588"; // SHA1 от UTF-8 "пароль1"
            try
            {
                // Only the matching password returns the user name, so the hub must hash non-ASCII
                // input with the same encoding as the stored hash.
                Assert.Equal("администратор", Call(Guid.NewGuid().ToString(), hub => hub.AuthenticateAndGetClientData(
                    new Credentials { UserLogin = "администратор", UserPassword = "пароль1" })).UserName);
                Assert.Null(Call(Guid.NewGuid().ToString(), hub => hub.AuthenticateAndGetClientData(
                    new Credentials { UserLogin = "администратор", UserPassword = "секрет1" })).UserName);
            }
            finally
            {
                user.Login = user.WebPassword = null;
            }
        }

        [Fact]
        public void LogOutOrDisconnect_ForgetsTheConnection()
        {
            var id = SignIn();

            // LogOut answers with the string "True" while the client receives a boolean true
            // through getLogoutResult.
            Assert.Equal("True", Call(id, hub => hub.LogOut(id)));

            Assert.Equal(true, ClientCall(id, "getLogoutResult").Arguments[0]);
            // After logout the id is forgotten: server time comes back null and no object Guids
            // stay allowed.
            Assert.Null(Call(id, hub => hub.GetServerTime(id)));
            Assert.Empty(CommonStorage.GetAllowedObjectGuidsList(id));

            var disconnected = SignIn();
            // A disconnect with no logout must drop the session just as LogOut does.
            Call(disconnected, hub => hub.OnDisconnected(true));
            Assert.False(CommonStorage.IsAutheniticatedForEvents(disconnected));
        }

        [Fact]
        public void ForeignConnectionId_GetsNull()
        {
            var id = SignIn();
            var other = SignIn();

            // Calling as one connection while naming another is refused; GetLastEventIndex signals
            // this with -1 rather than null.
            Assert.Null(Call(id, hub => hub.GetServerTime(other)));
            Assert.Null(Call(id, hub => hub.GetAllGeoDevices(other)));
            Assert.Null(Call(id, hub => hub.GetGeoDevices(new GnssOnInfo { ConnectionId = other, GnssOn = true })));
            Assert.Equal(-1, Call(id, hub => hub.GetLastEventIndex(other)));
            Assert.Equal(GetEventsErrorCodes.NoRights, Call(id, hub => hub.GetEvents(other)).ErrorCode);
        }
    }
}
