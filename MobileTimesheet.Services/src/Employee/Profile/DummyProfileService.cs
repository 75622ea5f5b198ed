/*
 * Returns a fixed sample user with no department. It does not touch the network or the device
 * storage.
 */
using System;
using System.Reactive.Linq;
using MobileTimesheet.Models;

namespace MobileTimesheet.Services.Employee.Profile
{
    public class DummyProfileService : IProfileService
    {
        public const string UserKey = "USER_KEY";

        public IObservable<User> GetProfile()
        {
            return Observable.Return(new User
            {
                EmployeeNumber = "0904",
                Name = "Sample Employee",
                Position = "Supervisor"
            });
        }
    }
}
