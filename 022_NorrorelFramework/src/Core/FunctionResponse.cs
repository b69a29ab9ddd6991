/*
 * Reports the outcome of a function call: Success, a FunctionArgument payload in Result, and on
 * failure translation tokens for the reason and its title plus an optional image. The static Ok
 * and Fail factories build the common cases, and the OkTask variants wrap Ok in a completed task
 * for async signatures. The With methods write into Result and return the response itself, so they
 * chain after a factory, e.g. FunctionResponse.Ok().WithInt(5). The implicit bool conversion lets
 * callers write if (response) to test success.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications;

namespace Norrorel.Framework.Core
{
    public class FunctionResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// Starts as an empty FunctionArgument so the With methods can write into it without a null
        /// check. Only the factories and CopyValuesFrom replace it.
        /// </summary>
        public FunctionArgument Result { get; private set; } = new FunctionArgument();

        public TokenWithParameters? ReasonFailure { get; set; }
        public TokenWithParameters? ReasonFailureTitle { get; set; }
        public int ExecutionTimeMilliseconds { get; set; }

        public string? Log { get; set; }
        public string? Image { get; set; }
        
        public List<EntityNotification>? Notifications { get; set; }

        
        public FunctionResponse()
        {
        }

        /// <summary>
        /// Deserializes Result.Json, the text stored by Ok(object) or WithJsonObject, into T with
        /// the FromJson extension. The other Result slots are not consulted.
        /// </summary>
        public T? ResultTo<T>()
        {
            return Result.Json.FromJson<T>();
        }

        public static FunctionResponse Ok()
        {
            return new FunctionResponse() {Success = true};
        }

        public static FunctionResponse Ok(FunctionArgument result)
        {
            return new FunctionResponse() {Success = true, Result = result};
        }

        /// <summary>
        /// Serializes returnValue into Result.Json, which ResultTo&lt;T&gt; later reads back. A
        /// null value leaves Json null.
        /// </summary>
        public static FunctionResponse Ok(object? returnValue)
        {
            return Ok(new FunctionArgument().WithJsonObject(returnValue));
        }

        public static FunctionResponse Fail(TokenWithParameters failureReason, TokenWithParameters? failureReasonTitle = null, string? norrorelImage = null)
        {
            return new FunctionResponse()
            {
                Success = false, ReasonFailure = failureReason, ReasonFailureTitle = failureReasonTitle, Image = norrorelImage
            };
        }

        /// <summary>
        /// Wraps each token's Name in a TokenWithParameters that has no parameters. The title is
        /// wrapped only when given; otherwise ReasonFailureTitle stays null.
        /// </summary>
        public static FunctionResponse Fail(NorrorelTranslateToken failureReason, NorrorelTranslateToken? failureReasonTitle = null, string? norrorelImage = null)
        {
            return new FunctionResponse()
            {
                Success = false, ReasonFailure = new TokenWithParameters(failureReason.Name), ReasonFailureTitle = failureReasonTitle != null ? new TokenWithParameters(failureReasonTitle.Name) : null, Image = norrorelImage
            };
        }
        
        public static Task<FunctionResponse> OkTask()
        {
            return Task.FromResult(Ok());
        }

        public static Task<FunctionResponse> OkTask(FunctionArgument result)
        {
            return Task.FromResult(Ok(result));
        }

        public static Task<FunctionResponse> OkTask(object? returnValue)
        {
            return Task.FromResult(Ok(returnValue));
        }


        /// <summary>
        /// ExecutionTimeMilliseconds and Log are not copied and keep this response's values. Result
        /// and Notifications are assigned by reference, so both responses then share them, and a
        /// With call on either one changes both.
        /// </summary>
        public void CopyValuesFrom(FunctionResponse source)
        {
            this.Success = source.Success;
            this.ReasonFailure = source.ReasonFailure;
            this.ReasonFailureTitle = source.ReasonFailureTitle;
            this.Result = source.Result;
            this.Image = source.Image;
            this.Notifications = source.Notifications;
        }

        /// <summary>
        /// A null response counts as false, just as a failed one does, so if (response) needs no
        /// separate null check.
        /// </summary>
        public static implicit operator bool(FunctionResponse? response)
        {
            return response?.Success ?? false;
        }

        public FunctionResponse WithInt(int? value)
        {
            Result.Int = value;
            return this;
        }

        public FunctionResponse WithInt(int value)
        {
            Result.Int = value;
            return this;
        }

        public FunctionResponse WithDouble(double? value)
        {
            Result.Double = value;
            return this;
        }

        public FunctionResponse WithDouble(double value)
        {
            Result.Double = value;
            return this;
        }

        public FunctionResponse WithBool(bool? value)
        {
            Result.Bool = value;
            return this;
        }

        public FunctionResponse WithBool(bool value)
        {
            Result.Bool = value;
            return this;
        }

        public FunctionResponse WithString(string value)
        {
            Result.String = value;
            return this;
        }

        public FunctionResponse WithTypedId(NorrorelTypedId value)
        {
            Result.TypedId = value;
            return this;
        }

        public FunctionResponse WithIntList(IEnumerable<int?> list)
        {
            Result.IntList = new List<int?>(list);
            return this;
        }

        /// <summary>
        /// Each int is widened to int? to fit the nullable Result.IntList.
        /// </summary>
        public FunctionResponse WithIntList(IEnumerable<int> list)
        {
            Result.IntList = new List<int?>(list.Select(x => (int?) x));
            return this;
        }

        public FunctionResponse WithDoubleList(IEnumerable<double?> list)
        {
            Result.DoubleList = new List<double?>(list);
            return this;
        }

        public FunctionResponse WithDoubleList(IEnumerable<double> list)
        {
            Result.DoubleList = new List<double?>(list.Select(x => (double?) x));
            return this;
        }

        public FunctionResponse WithBoolList(IEnumerable<bool?> list)
        {
            Result.BoolList = new List<bool?>(list);
            return this;
        }

        public FunctionResponse WithBoolList(IEnumerable<bool> list)
        {
            Result.BoolList = new List<bool?>(list.Select(x => (bool?) x));
            return this;
        }

        public FunctionResponse WithStringList(IEnumerable<string> list)
        {
            Result.StringList = new List<string>(list);
            return this;
        }

        /// <summary>
        /// Assigns the key to the string-typed Result.DomainKey, using the same conversion as
        /// FunctionArgument.WithDomainKey.
        /// </summary>
        public FunctionResponse WithDomainKey(NorrorelDomainKey key)
        {
            Result.DomainKey = key;
            return this;
        }
        public FunctionResponse WithDomainKey(string key)
        {
            Result.DomainKey = key;
            return this;
        }

        /// <summary>
        /// Keys are stored as their ToString() text in Result.DomainKeyList.
        /// </summary>
        public FunctionResponse WithDomainKeyList(IEnumerable<NorrorelDomainKey> list)
        {
            Result.DomainKeyList = new List<string>(list.Select(x => x.ToString()).ToList());
            return this;
        }

        public FunctionResponse WithDomainKeyList(IEnumerable<string> list)
        {
            Result.DomainKeyList = new List<string>(list);
            return this;
        }

        /// <summary>
        /// Unlike FunctionArgument.WithEnum, this takes a nullable enum. Null sets EnumName to
        /// null.
        /// </summary>
        public FunctionResponse WithEnum(NorrorelEnum? enumvalue)
        {
            Result.EnumName = enumvalue?.Name;
            return this;
        }

        public FunctionResponse WithJsonObject(object? value)
        {
            Result.Json = value?.ToJson();
            return this;
        }

        /// <summary>
        /// Stores the text as it is, without serializing, so ResultTo&lt;T&gt; deserializes exactly
        /// this string.
        /// </summary>
        public FunctionResponse WithJsonString(string json)
        {
            Result.Json = json;
            return this;
        }
        
    }
}
