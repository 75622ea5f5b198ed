/*
 * Implements ITimesheetApi by handing every call to a Refit IRequestBuilder. Each method puts its
 * parameters in an object array in declaration order. It then asks requestBuilder for the request
 * function registered under the interface method's name and parameter types, runs that function
 * against the shared Client, and casts the boxed result to the method's observable type. The class
 * keeps no state besides Client and requestBuilder, both set once in the constructor. Each method
 * appears twice, as a public member and as an explicit ITimesheetApi implementation with an
 * identical body; calls made through the interface reach the explicit one.
 */
#pragma warning disable
namespace Refit.Implementation {
    using System;
    using System.Net.Http;
    using Refit;

    /// <summary>
    /// The wrapper is static and internal, and the implementation nested in it is private. Code
    /// outside the wrapper therefore can't name the implementation class and has to hold instances
    /// as ITimesheetApi or object.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::MobileTimesheet.ServicesRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class GeneratedMobileTimesheet_Services
    {
    /// <inheritdoc />
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::MobileTimesheet.ServicesRefitInternalGenerated.Preserve]

    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    private class MobileTimesheetServicesITimesheetApi : MobileTimesheet.Services.ITimesheetApi
    {
        
        /// <inheritdoc />
        public HttpClient Client { get; }
        /// <summary>
        /// Supplies, for each method name and parameter type list, the function that builds and
        /// sends the request. Every method depends on it, so a null builder makes each call throw
        /// NullReferenceException.
        /// </summary>
        readonly IRequestBuilder requestBuilder;

        /// <inheritdoc />
        public MobileTimesheetServicesITimesheetApi(HttpClient client, IRequestBuilder requestBuilder)
        {
            // Stored as given and passed to every request function; this class neither creates,
            // changes nor disposes the client.
            Client = client;
            // Neither argument is checked for null here; a missing one shows up only when a method
            // runs.
            this.requestBuilder = requestBuilder;
        }

        /// <inheritdoc />
        public System.IObservable<MobileTimesheet.Models.Responses.LoginResponse> Login(MobileTimesheet.Models.Requests.LoginRequest loginRequest)
        {
            
            // Values are listed in the same order as the parameter types below, which is how each
            // value lines up with its declared parameter.
            var arguments = new object[] { loginRequest };
            // The name and type list select the interface method to build. The returned delegate
            // yields object, so the cast to IObservable<LoginResponse> throws InvalidCastException
            // if it hands back anything else.
            return (System.IObservable<MobileTimesheet.Models.Responses.LoginResponse>) requestBuilder.BuildRestResultFuncForMethod("Login", new Type[] { typeof(MobileTimesheet.Models.Requests.LoginRequest)} )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<MobileTimesheet.Models.User> GetProfile(MobileTimesheet.Models.Requests.ProfileRequest profileRequest)
        {
            
            // The single ProfileRequest fills the one slot even when it is null; the array length
            // still matches the one-entry type list.
            var arguments = new object[] { profileRequest };
            // The builder is asked for the function on every call; nothing in this class keeps the
            // delegate between calls.
            return (System.IObservable<MobileTimesheet.Models.User>) requestBuilder.BuildRestResultFuncForMethod("GetProfile", new Type[] { typeof(MobileTimesheet.Models.Requests.ProfileRequest)} )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Shift>> GetShifts()
        {
            
            // An empty array goes with an empty type list, since GetShifts takes no parameters.
            var arguments = new object[] {  };
            // The lookup key is the plain string "GetShifts", so it has to stay equal to the
            // interface method's name, or the lookup no longer finds it.
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Shift>>) requestBuilder.BuildRestResultFuncForMethod("GetShifts", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Project>> GetProjects()
        {
            
            // Same empty-argument pattern as GetShifts; only the method name and the element type,
            // Project, differ.
            var arguments = new object[] {  };
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Project>>) requestBuilder.BuildRestResultFuncForMethod("GetProjects", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Location>> GetLocations()
        {
            
            // No parameters; the result arrives as a list of Location values.
            var arguments = new object[] {  };
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Location>>) requestBuilder.BuildRestResultFuncForMethod("GetLocations", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Overtime>> GetOvertimes()
        {
            
            // No arguments; the cast target is IObservable<IList<Overtime>>, the interface's
            // declared return type.
            var arguments = new object[] {  };
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Overtime>>) requestBuilder.BuildRestResultFuncForMethod("GetOvertimes", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<MobileTimesheet.Models.Responses.SubmitTimesheetResponse> SubmitTimesheet(System.Collections.Generic.List<MobileTimesheet.Models.Requests.SubmitTimesheetRequest> submitTimesheetRequest)
        {
            
            // The whole list goes in as one argument, not one element per timesheet, so a single
            // request function call carries every entry of the list.
            var arguments = new object[] { submitTimesheetRequest };
            // The type list names the concrete List<SubmitTimesheetRequest>, the parameter's exact
            // declared type, which the lookup needs to match.
            return (System.IObservable<MobileTimesheet.Models.Responses.SubmitTimesheetResponse>) requestBuilder.BuildRestResultFuncForMethod("SubmitTimesheet", new Type[] { typeof(System.Collections.Generic.List<MobileTimesheet.Models.Requests.SubmitTimesheetRequest>)} )(Client, arguments);
        }
        /// <inheritdoc />
        public System.IObservable<MobileTimesheet.Models.Responses.SubmitTimesheetResponse> CancelTimesheet(System.Collections.Generic.List<MobileTimesheet.Models.Requests.CancelTimesheetRequest> request)
        {
            
            // Cancel takes a list of CancelTimesheetRequest, but its result is cast to
            // SubmitTimesheetResponse, the same response type that submission returns.
            var arguments = new object[] { request };
            return (System.IObservable<MobileTimesheet.Models.Responses.SubmitTimesheetResponse>) requestBuilder.BuildRestResultFuncForMethod("CancelTimesheet", new Type[] { typeof(System.Collections.Generic.List<MobileTimesheet.Models.Requests.CancelTimesheetRequest>)} )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<System.Collections.Generic.IEnumerable<MobileTimesheet.Models.Responses.TimesheetResponse>> GetTimesheets(MobileTimesheet.Models.Requests.GetTimesheetRequest request)
        {
            
            // One GetTimesheetRequest argument; the result is typed as IEnumerable rather than
            // IList, so callers only get enumeration through this signature.
            var arguments = new object[] { request };
            return (System.IObservable<System.Collections.Generic.IEnumerable<MobileTimesheet.Models.Responses.TimesheetResponse>>) requestBuilder.BuildRestResultFuncForMethod("GetTimesheets", new Type[] { typeof(MobileTimesheet.Models.Requests.GetTimesheetRequest)} )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<System.Collections.Generic.IEnumerable<MobileTimesheet.Models.Attachment>> GetAttachments(string docRef, string docCode)
        {
            
            // docRef comes before docCode. Both are strings, so swapping them in the array would
            // pass each value as the other parameter, and no type check would catch it.
            var arguments = new object[] { docRef, docCode };
            return (System.IObservable<System.Collections.Generic.IEnumerable<MobileTimesheet.Models.Attachment>>) requestBuilder.BuildRestResultFuncForMethod("GetAttachments", new Type[] { typeof(string), typeof(string)} )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<MobileTimesheet.Models.Attachment> GetAttachmentDetail(long filePk)
        {
            
            // filePk is boxed into the object array; its type entry is typeof(long), not a
            // nullable long, to match the declared parameter.
            var arguments = new object[] { filePk };
            return (System.IObservable<MobileTimesheet.Models.Attachment>) requestBuilder.BuildRestResultFuncForMethod("GetAttachmentDetail", new Type[] { typeof(long)} )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<MobileTimesheet.Models.Responses.AttachmentResponse> DeleteAttachment(System.Collections.Generic.List<MobileTimesheet.Models.Requests.DeleteAttachmentRequest> request)
        {
            
            // The list of delete requests travels as one argument, and the answer is a single
            // AttachmentResponse, not one per item.
            var arguments = new object[] { request };
            return (System.IObservable<MobileTimesheet.Models.Responses.AttachmentResponse>) requestBuilder.BuildRestResultFuncForMethod("DeleteAttachment", new Type[] { typeof(System.Collections.Generic.List<MobileTimesheet.Models.Requests.DeleteAttachmentRequest>)} )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<MobileTimesheet.Models.Responses.AttachmentResponse> SubmitAttachments(string employeeCode, System.Collections.Generic.List<StreamPart> streams, string docRef, string docCode)
        {
            
            // Four arguments in declaration order: employeeCode, the StreamPart list, docRef and
            // docCode. The three strings share a type, so order mistakes among them would not be
            // caught by the compiler.
            var arguments = new object[] { employeeCode, streams, docRef, docCode };
            // The StreamPart list is passed as is; this method neither reads nor disposes the
            // streams it holds.
            return (System.IObservable<MobileTimesheet.Models.Responses.AttachmentResponse>) requestBuilder.BuildRestResultFuncForMethod("SubmitAttachments", new Type[] { typeof(string), typeof(System.Collections.Generic.List<StreamPart>), typeof(string), typeof(string)} )(Client, arguments);
        }

        /// <inheritdoc />
        public System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Supervisor>> GetSupervisors()
        {
            
            // The last parameterless call. As in every body here there is no try/catch, so an
            // exception from the lookup or the delegate reaches the caller directly.
            var arguments = new object[] {  };
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Supervisor>>) requestBuilder.BuildRestResultFuncForMethod("GetSupervisors", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<MobileTimesheet.Models.Responses.LoginResponse> global::MobileTimesheet.Services.ITimesheetApi.Login(MobileTimesheet.Models.Requests.LoginRequest loginRequest)
        {
            
            // Calls made through an ITimesheetApi reference land here, not in the public Login
            // above. The two bodies are identical, and a change to one has to be copied to the
            // other, or the two call paths will behave differently.
            var arguments = new object[] { loginRequest };
            return (System.IObservable<MobileTimesheet.Models.Responses.LoginResponse>) requestBuilder.BuildRestResultFuncForMethod("Login", new Type[] { typeof(MobileTimesheet.Models.Requests.LoginRequest)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<MobileTimesheet.Models.User> global::MobileTimesheet.Services.ITimesheetApi.GetProfile(MobileTimesheet.Models.Requests.ProfileRequest profileRequest)
        {
            
            // Explicit GetProfile: same lookup as the public version, so any change to its key or
            // types has to be made in both places.
            var arguments = new object[] { profileRequest };
            return (System.IObservable<MobileTimesheet.Models.User>) requestBuilder.BuildRestResultFuncForMethod("GetProfile", new Type[] { typeof(MobileTimesheet.Models.Requests.ProfileRequest)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Shift>> global::MobileTimesheet.Services.ITimesheetApi.GetShifts()
        {
            
            // Interface-side GetShifts, with the same empty arguments and types as the public
            // copy.
            var arguments = new object[] {  };
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Shift>>) requestBuilder.BuildRestResultFuncForMethod("GetShifts", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Project>> global::MobileTimesheet.Services.ITimesheetApi.GetProjects()
        {
            
            // Reached when GetProjects is called on the interface type; the public copy serves
            // calls on the concrete type, which only this wrapper can name.
            var arguments = new object[] {  };
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Project>>) requestBuilder.BuildRestResultFuncForMethod("GetProjects", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Location>> global::MobileTimesheet.Services.ITimesheetApi.GetLocations()
        {
            
            // Interface copy of GetLocations; the lookup key and the empty lists are the same as
            // in the public body.
            var arguments = new object[] {  };
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Location>>) requestBuilder.BuildRestResultFuncForMethod("GetLocations", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Overtime>> global::MobileTimesheet.Services.ITimesheetApi.GetOvertimes()
        {
            
            // Interface copy of GetOvertimes. It casts to the same IList<Overtime> type, so both
            // copies fail the same way on a mismatched result.
            var arguments = new object[] {  };
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Overtime>>) requestBuilder.BuildRestResultFuncForMethod("GetOvertimes", new Type[] {  } )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<MobileTimesheet.Models.Responses.SubmitTimesheetResponse> global::MobileTimesheet.Services.ITimesheetApi.SubmitTimesheet(System.Collections.Generic.List<MobileTimesheet.Models.Requests.SubmitTimesheetRequest> submitTimesheetRequest)
        {
            
            // Through the interface, the submit list is again wrapped as a single element of the
            // argument array.
            var arguments = new object[] { submitTimesheetRequest };
            return (System.IObservable<MobileTimesheet.Models.Responses.SubmitTimesheetResponse>) requestBuilder.BuildRestResultFuncForMethod("SubmitTimesheet", new Type[] { typeof(System.Collections.Generic.List<MobileTimesheet.Models.Requests.SubmitTimesheetRequest>)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<MobileTimesheet.Models.Responses.SubmitTimesheetResponse> global::MobileTimesheet.Services.ITimesheetApi.CancelTimesheet(System.Collections.Generic.List<MobileTimesheet.Models.Requests.CancelTimesheetRequest> request)
        {
            
            // Interface-side cancel; it keeps the SubmitTimesheetResponse cast of the public copy.
            var arguments = new object[] { request };
            return (System.IObservable<MobileTimesheet.Models.Responses.SubmitTimesheetResponse>) requestBuilder.BuildRestResultFuncForMethod("CancelTimesheet", new Type[] { typeof(System.Collections.Generic.List<MobileTimesheet.Models.Requests.CancelTimesheetRequest>)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<System.Collections.Generic.IEnumerable<MobileTimesheet.Models.Responses.TimesheetResponse>> global::MobileTimesheet.Services.ITimesheetApi.GetTimesheets(MobileTimesheet.Models.Requests.GetTimesheetRequest request)
        {
            
            // Interface-side GetTimesheets; its request object is passed as the only argument,
            // null included.
            var arguments = new object[] { request };
            return (System.IObservable<System.Collections.Generic.IEnumerable<MobileTimesheet.Models.Responses.TimesheetResponse>>) requestBuilder.BuildRestResultFuncForMethod("GetTimesheets", new Type[] { typeof(MobileTimesheet.Models.Requests.GetTimesheetRequest)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<System.Collections.Generic.IEnumerable<MobileTimesheet.Models.Attachment>> global::MobileTimesheet.Services.ITimesheetApi.GetAttachments(string docRef, string docCode)
        {
            
            // Interface copy of GetAttachments; docRef must stay before docCode here as well.
            var arguments = new object[] { docRef, docCode };
            return (System.IObservable<System.Collections.Generic.IEnumerable<MobileTimesheet.Models.Attachment>>) requestBuilder.BuildRestResultFuncForMethod("GetAttachments", new Type[] { typeof(string), typeof(string)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<MobileTimesheet.Models.Attachment> global::MobileTimesheet.Services.ITimesheetApi.GetAttachmentDetail(long filePk)
        {
            
            // Interface copy of GetAttachmentDetail; filePk is boxed just as in the public body.
            var arguments = new object[] { filePk };
            return (System.IObservable<MobileTimesheet.Models.Attachment>) requestBuilder.BuildRestResultFuncForMethod("GetAttachmentDetail", new Type[] { typeof(long)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<MobileTimesheet.Models.Responses.AttachmentResponse> global::MobileTimesheet.Services.ITimesheetApi.DeleteAttachment(System.Collections.Generic.List<MobileTimesheet.Models.Requests.DeleteAttachmentRequest> request)
        {
            
            // Interface-side delete; the list is passed whole, and an empty list is still sent as
            // one argument.
            var arguments = new object[] { request };
            return (System.IObservable<MobileTimesheet.Models.Responses.AttachmentResponse>) requestBuilder.BuildRestResultFuncForMethod("DeleteAttachment", new Type[] { typeof(System.Collections.Generic.List<MobileTimesheet.Models.Requests.DeleteAttachmentRequest>)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<MobileTimesheet.Models.Responses.AttachmentResponse> global::MobileTimesheet.Services.ITimesheetApi.SubmitAttachments(string employeeCode, System.Collections.Generic.List<StreamPart> streams, string docRef, string docCode)
        {
            
            // Interface copy of SubmitAttachments; the four values keep the order employeeCode,
            // streams, docRef, docCode.
            var arguments = new object[] { employeeCode, streams, docRef, docCode };
            return (System.IObservable<MobileTimesheet.Models.Responses.AttachmentResponse>) requestBuilder.BuildRestResultFuncForMethod("SubmitAttachments", new Type[] { typeof(string), typeof(System.Collections.Generic.List<StreamPart>), typeof(string), typeof(string)} )(Client, arguments);
        }

        /// <inheritdoc />
        System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Supervisor>> global::MobileTimesheet.Services.ITimesheetApi.GetSupervisors()
        {
            
            // Interface-side GetSupervisors, the last mapped member; like every body here it
            // builds a fresh argument array on each call.
            var arguments = new object[] {  };
            // The cast target matches the interface's return type exactly, so changing that type
            // in ITimesheetApi needs the same change in both copies.
            return (System.IObservable<System.Collections.Generic.IList<MobileTimesheet.Models.Supervisor>>) requestBuilder.BuildRestResultFuncForMethod("GetSupervisors", new Type[] {  } )(Client, arguments);
        }
    }
    }
}
namespace MobileTimesheet.ServicesRefitInternalGenerated
{
    using System;

    /// <summary>
    /// Instructs the code generator to not strip away the attributed member or type even if not used.
    /// Note this attribute doesn't guarantee that the member or type won't be optimized away by the
    /// linker as it doesn't have any effect on the linker.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]

    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Event | global::System.AttributeTargets.Field | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Struct)]
    internal sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Instructs the code generator to not strip away the attributed member any even if not used.
        /// Note this attribute doesn't guarantee that a member won't be optimized away by the linker as
        /// it doesn't have any effect on the linker.
        /// </summary>
        public bool AllMembers;
        /// <summary>
        /// Instructs the code generator to not strip away a member even if not used.
        /// Note this attribute doesn't guarantee that a member won't be optimized away by the linker as
        /// it doesn't have any effect on the linker.
        /// </summary>
        public bool Conditional;
    }
}
#pragma warning restore
