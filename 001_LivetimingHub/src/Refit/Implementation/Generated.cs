#pragma warning disable
namespace Refit.Implementation {
    using global::System;
    using global::System.Net.Http;
    using global::System.Text.Json;
    using global::System.Threading.Tasks;
    using global::System.Threading;
    using global::Refit;
    using global::System.Collections.Generic;
    using LivetimingHub.Models;
    using LivetimingHub.Services;


    /// <summary>
    /// Static container for the client classes. The EditorBrowsable setting hides it from code
    /// completion, it is excluded from coverage reports, and the debugger steps over its members
    /// instead of into them.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::LivetimingHubRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    static class Generated
    {
        /// <summary>
        /// Client for IApiBlobLivetimingCoreHub. Most methods return the raw HttpResponseMessage,
        /// so Refit hands back the response without deserializing it or throwing on an error
        /// status, and the caller must check the status, read the body and dispose the message.
        /// GetLiveUpdateId and GetLiveStartId instead return Task&lt;int&gt;, whose body is
        /// deserialized to a number.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::LivetimingHubRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class LivetimingHubServicesIApiBlobLivetimingCoreHub
            : LivetimingHub.Services.IApiBlobLivetimingCoreHub
        {
            /// <inheritdoc />
            public HttpClient Client { get; }
            /// <summary>
            /// Produces, per interface method, the delegate that formats the request from that
            /// method's attributes and the supplied arguments; every call on this instance goes
            /// through it.
            /// </summary>
            readonly IRequestBuilder requestBuilder;
            /// <inheritdoc />
            public LivetimingHubServicesIApiBlobLivetimingCoreHub(HttpClient client, IRequestBuilder requestBuilder)
            {
                // The property is get-only, so this is the one place the client is set; every
                // request from this instance uses it, along with its base address and default
                // headers.
                Client = client;
                // Neither argument is checked for null, so a null builder shows up as a
                // NullReferenceException at the first method call rather than here.
                this.requestBuilder = requestBuilder;
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetMeets(string year, CancellationToken cancellationToken)
            {
                // The array order must match the interface parameter order, because the delegate
                // binds each element to the parameter at the same position. Here index 0 is year
                // and index 1 is the token, which Refit uses for cancellation rather than sending
                // it as a value.
                var arguments = new object[] { year, cancellationToken };
                // The name and the Type array together identify the interface method, so a
                // mismatch with the interface signature surfaces only at run time. The delegate
                // returns object, so the explicit cast is required; it throws InvalidCastException
                // if the interface's return type changes without this line.
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetMeets", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetSwimmers(string id, CancellationToken cancellationToken)
            {
                // Passing the token inside the array lets the delegate hand it on to the send, so
                // cancelling it ends the request with an OperationCanceledException.
                var arguments = new object[] { id, cancellationToken };
                // This has the same (string, CancellationToken) type list as GetMeets, so only the
                // name tells the two lookups apart.
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetSwimmers", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetRaceEvent(string id, string eventNumber, CancellationToken cancellationToken)
            {
                // Three elements in the order id, eventNumber, token. eventNumber is a string, so
                // text such as "12" is passed on as given, with no numeric check here.
                var arguments = new object[] { id, eventNumber, cancellationToken };
                // The three types line up one-to-one with the three arguments above; adding an
                // interface parameter means inserting it at the same position in both arrays.
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetRaceEvent", new Type[] { typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetRaceSwimmerEvent(string id, string eventNumber, string swimmers, string swimclub, CancellationToken cancellationToken)
            {
                // Five elements: with id "A", eventNumber "3", swimmers "S" and swimclub "C",
                // index 2 holds "S" and index 3 holds "C". Because the array is object[], swapping
                // the two compiles and sends each value under the other's parameter.
                var arguments = new object[] { id, eventNumber, swimmers, swimclub, cancellationToken };
                // Four string types followed by CancellationToken, matching the five-element
                // arguments array in both length and order.
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetRaceSwimmerEvent", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetMeetSchedule(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetMeetSchedule", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetMeetEvents(string id, CancellationToken cancellationToken)
            {
                // Only the id and token go in; the caller receives the unparsed response and must
                // read the events from its body.
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetMeetEvents", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetDocuments(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetDocuments", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveRaceCollection(string id, CancellationToken cancellationToken)
            {
                // First of two GetLiveRaceCollection overloads; its two-entry Type array makes the
                // builder choose the (string, CancellationToken) overload and not the one that
                // takes updateid.
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveRaceCollection", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveRaceCollection(string id, int updateid, CancellationToken cancellationToken)
            {
                // updateid is an int, so placing it in the object array boxes it; for updateid 42
                // the array is { id, 42, token }.
                var arguments = new object[] { id, updateid, cancellationToken };
                // Both overloads share a name, so the middle typeof(int) is the only thing that
                // selects this one, with the three-element array matching its three parameters.
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveRaceCollection", new Type[] { typeof(string), typeof(int), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveHeatRaceCollection(string id, string eventNumber, string heatNumber, CancellationToken cancellationToken)
            {
                // id, eventNumber and heatNumber are all strings, so the compiler cannot catch a
                // swap between event and heat; position alone decides which parameter each value
                // fills.
                var arguments = new object[] { id, eventNumber, heatNumber, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveHeatRaceCollection", new Type[] { typeof(string), typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveRaceStart(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveRaceStart", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> IsMeetRunning(string id, CancellationToken cancellationToken)
            {
                // The result is the raw response, so the answer has to be read from it by the
                // caller.
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("IsMeetRunning", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<int> GetLiveUpdateId(string id, CancellationToken cancellationToken)
            {
                // Unlike the methods above, this returns Task<int>: Refit reads the response body
                // and deserializes it to an int before the task completes.
                var arguments = new object[] { id, cancellationToken };
                // The cast must name Task<int> exactly; casting to Task<HttpResponseMessage> like
                // the neighbouring methods would throw InvalidCastException at run time.
                return (Task<int>)requestBuilder.BuildRestResultFuncForMethod("GetLiveUpdateId", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<int> GetLiveStartId(string id, CancellationToken cancellationToken)
            {
                // Handled like GetLiveUpdateId, with its own name in the lookup and an int result.
                var arguments = new object[] { id, cancellationToken };
                return (Task<int>)requestBuilder.BuildRestResultFuncForMethod("GetLiveStartId", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetServerTimeDelta(CancellationToken cancellationToken)
            {
                // Only the token is passed, so both arrays have a single entry and the request
                // carries no values supplied by the caller.
                var arguments = new object[] { cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetServerTimeDelta", new Type[] { typeof(CancellationToken) })(Client, arguments);
            }
        }

        /// <summary>
        /// Client for IApiLivetimingCoreHub with the same fifteen methods and parameter lists as
        /// the class above. Here every method, GetLiveUpdateId and GetLiveStartId included, returns
        /// the raw HttpResponseMessage.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::LivetimingHubRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class LivetimingHubServicesIApiLivetimingCoreHub
            : LivetimingHub.Services.IApiLivetimingCoreHub
        {
            /// <inheritdoc />
            public HttpClient Client { get; }
            /// <summary>
            /// Each class has its own builder field; instances share nothing apart from what the
            /// caller passes to their constructors.
            /// </summary>
            readonly IRequestBuilder requestBuilder;
            /// <inheritdoc />
            public LivetimingHubServicesIApiLivetimingCoreHub(HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                // Set once here and read on every call, so the builder must be usable for this
                // interface before any method runs.
                this.requestBuilder = requestBuilder;
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetMeets(string year, CancellationToken cancellationToken)
            {
                var arguments = new object[] { year, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetMeets", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetSwimmers(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetSwimmers", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetRaceEvent(string id, string eventNumber, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, eventNumber, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetRaceEvent", new Type[] { typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetRaceSwimmerEvent(string id, string eventNumber, string swimmers, string swimclub, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, eventNumber, swimmers, swimclub, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetRaceSwimmerEvent", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetMeetSchedule(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetMeetSchedule", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetMeetEvents(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetMeetEvents", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetDocuments(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetDocuments", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveRaceCollection(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveRaceCollection", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveRaceCollection(string id, int updateid, CancellationToken cancellationToken)
            {
                // Same overload pair as in the class above: the typeof(int) entry in the next line
                // decides which GetLiveRaceCollection the builder binds.
                var arguments = new object[] { id, updateid, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveRaceCollection", new Type[] { typeof(string), typeof(int), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveHeatRaceCollection(string id, string eventNumber, string heatNumber, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, eventNumber, heatNumber, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveHeatRaceCollection", new Type[] { typeof(string), typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveRaceStart(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveRaceStart", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> IsMeetRunning(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("IsMeetRunning", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveUpdateId(string id, CancellationToken cancellationToken)
            {
                // In this class GetLiveUpdateId returns the raw response, so the number is not
                // deserialized and the caller must parse it from the body.
                var arguments = new object[] { id, cancellationToken };
                // The cast targets Task<HttpResponseMessage> to match this interface; copying the
                // Task<int> cast from the class above would throw at run time.
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveUpdateId", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetLiveStartId(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetLiveStartId", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<HttpResponseMessage> GetServerTimeDelta(CancellationToken cancellationToken)
            {
                var arguments = new object[] { cancellationToken };
                // Same single-token shape as in the class above; only the returned task type
                // differs between the classes.
                return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("GetServerTimeDelta", new Type[] { typeof(CancellationToken) })(Client, arguments);
            }
        }

        /// <summary>
        /// Client for IApiSwimLaneLiveBlob, whose eight methods return typed results. Refit
        /// deserializes each response body into the model named in the task, such as
        /// IEnumerable&lt;MeetItem&gt;, and raises an ApiException for an unsuccessful status
        /// instead of returning the response.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::LivetimingHubRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class LivetimingHubServicesIApiSwimLaneLiveBlob
            : LivetimingHub.Services.IApiSwimLaneLiveBlob
        {
            /// <inheritdoc />
            public HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            /// <inheritdoc />
            public LivetimingHubServicesIApiSwimLaneLiveBlob(HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }


            /// <inheritdoc />
            public Task<IEnumerable<MeetItem>> GetMeets(string year, CancellationToken cancellationToken)
            {
                // The arguments match the hub classes' GetMeets; only the result differs, arriving
                // as deserialized MeetItem objects.
                var arguments = new object[] { year, cancellationToken };
                return (Task<IEnumerable<MeetItem>>)requestBuilder.BuildRestResultFuncForMethod("GetMeets", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<IEnumerable<SwimmerItem>> GetSwimmers(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<IEnumerable<SwimmerItem>>)requestBuilder.BuildRestResultFuncForMethod("GetSwimmers", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<IEnumerable<RaceItem>> GetEventRaces(string id, string eventNumber, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, eventNumber, cancellationToken };
                // The lookup uses this interface's method name, GetEventRaces, even though the
                // parameter list matches GetRaceEvent in the hub classes; names must follow the
                // interface this class implements.
                return (Task<IEnumerable<RaceItem>>)requestBuilder.BuildRestResultFuncForMethod("GetEventRaces", new Type[] { typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<IEnumerable<RaceItem>> GetSwimmerRaces(string id, string eventNumber, string swimmers, string swimclub, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, eventNumber, swimmers, swimclub, cancellationToken };
                // Five-entry type list as in the hub classes, but the result is a RaceItem
                // sequence rather than a response message.
                return (Task<IEnumerable<RaceItem>>)requestBuilder.BuildRestResultFuncForMethod("GetSwimmerRaces", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<IEnumerable<MeetScheduleItem>> GetMeetSchedule(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<IEnumerable<MeetScheduleItem>>)requestBuilder.BuildRestResultFuncForMethod("GetMeetSchedule", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<MeetEvents> GetMeetEvents(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                // GetMeetEvents yields a single MeetEvents object, not a sequence, so its cast
                // differs from the collection-returning methods around it.
                return (Task<MeetEvents>)requestBuilder.BuildRestResultFuncForMethod("GetMeetEvents", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<IEnumerable<DocumentCollection>> GetDocuments(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                // The body is deserialized into a sequence of DocumentCollection models.
                return (Task<IEnumerable<DocumentCollection>>)requestBuilder.BuildRestResultFuncForMethod("GetDocuments", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<long> GetServerTimeDelta(CancellationToken cancellationToken)
            {
                var arguments = new object[] { cancellationToken };
                // The body is read as a 64-bit long, where the hub classes return the raw response
                // for the same call.
                return (Task<long>)requestBuilder.BuildRestResultFuncForMethod("GetServerTimeDelta", new Type[] { typeof(CancellationToken) })(Client, arguments);
            }
        }

        /// <summary>
        /// Client for IApiSwimLaneLiveFunction with five methods: three return RaceItem sequences
        /// and two return an int read from the body.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::LivetimingHubRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class LivetimingHubServicesIApiSwimLaneLiveFunction
            : LivetimingHub.Services.IApiSwimLaneLiveFunction
        {
            /// <inheritdoc />
            public HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            /// <inheritdoc />
            public LivetimingHubServicesIApiSwimLaneLiveFunction(HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }


            /// <inheritdoc />
            public Task<IEnumerable<RaceItem>> GetSwimmerRaces(string id, string eventNumber, string swimmers, string swimclub, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, eventNumber, swimmers, swimclub, cancellationToken };
                // The type list is identical to the other GetSwimmerRaces, but the request goes
                // through this instance's client and this interface's method.
                return (Task<IEnumerable<RaceItem>>)requestBuilder.BuildRestResultFuncForMethod("GetSwimmerRaces", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<IEnumerable<RaceItem>> GetLiveRaceCollection(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                // This interface has a single GetLiveRaceCollection, so the two-entry Type array
                // has one match and no overload needs separating.
                return (Task<IEnumerable<RaceItem>>)requestBuilder.BuildRestResultFuncForMethod("GetLiveRaceCollection", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<IEnumerable<RaceItem>> GetLiveHeatRaceCollection(string id, string eventNumber, string heatNumber, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, eventNumber, heatNumber, cancellationToken };
                return (Task<IEnumerable<RaceItem>>)requestBuilder.BuildRestResultFuncForMethod("GetLiveHeatRaceCollection", new Type[] { typeof(string), typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<int> GetLiveUpdateId(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                // The int result is deserialized from the body, as in the first class, rather than
                // returned as a raw response.
                return (Task<int>)requestBuilder.BuildRestResultFuncForMethod("GetLiveUpdateId", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }


            /// <inheritdoc />
            public Task<int> GetLiveStartId(string id, CancellationToken cancellationToken)
            {
                var arguments = new object[] { id, cancellationToken };
                return (Task<int>)requestBuilder.BuildRestResultFuncForMethod("GetLiveStartId", new Type[] { typeof(string), typeof(CancellationToken) })(Client, arguments);
            }
        }

        /// <summary>
        /// Client for IApiSwimLaneLiveV3, which has one method.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::LivetimingHubRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class LivetimingHubServicesIApiSwimLaneLiveV3
            : LivetimingHub.Services.IApiSwimLaneLiveV3
        {
            /// <inheritdoc />
            public HttpClient Client { get; }
            readonly IRequestBuilder requestBuilder;
            /// <inheritdoc />
            public LivetimingHubServicesIApiSwimLaneLiveV3(HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }


            /// <inheritdoc />
            public Task<IEnumerable<SwimmerTrophyModel>> GetAwardsSwimmerAsync(int birthYear, string lastName, string firstName, CancellationToken cancellationToken)
            {
                // birthYear comes first as a boxed int, then lastName, then firstName; the two
                // names share a type, so swapping them compiles and sends each under the other
                // parameter.
                var arguments = new object[] { birthYear, lastName, firstName, cancellationToken };
                // The Type array starts with typeof(int) to match birthYear; the body is
                // deserialized into a sequence of SwimmerTrophyModel.
                return (Task<IEnumerable<SwimmerTrophyModel>>)requestBuilder.BuildRestResultFuncForMethod("GetAwardsSwimmerAsync", new Type[] { typeof(int), typeof(string), typeof(string), typeof(CancellationToken) })(Client, arguments);
            }
        }
    }
}
#pragma warning restore
