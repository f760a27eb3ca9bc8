/*
 * Translates card error kinds and flag bitmasks into ErrorCategory values. ToHttpStatus maps five
 * listed kinds and sends every other kind to InternalError.
 */
using System.Runtime.CompilerServices;
using ErrorCategories;
using SmartCardErrors;

namespace StatusMapping
{
    internal static class StatusCodeMapper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ErrorCategory ToHttpStatus(ErrorCode code)
        {
            switch (code)
            {
                case ErrorCode.UNDEFINED:
                    return ErrorCategory.HttpCode301_MovedPermanently;
                case ErrorCode.OK:
                    return ErrorCategory.HttpCode200_OK;
                case ErrorCode.SENT:
                    return ErrorCategory.HttpCode202_Accepted;
                case ErrorCode.STORED:
                    return ErrorCategory.HttpCode201_Created;
                case ErrorCode.REJECTED:
                    return ErrorCategory.HttpCode300_MultipleChoices;
                default:
                    // Every other kind is a card error, which must not read as success.
                    return ErrorCategory.InternalError;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ErrorCategory FromFlags(uint flags)
        {
            // The bits are tested in a fixed order and the first match wins. For example, 0x30
            // sets both 0x10 and 0x20, and because 0x10 is tested first the result is SeeOther.
            if ((flags & 0x10u) != 0)
            {
                return ErrorCategory.HttpCode303_SeeOther;
            }
            if ((flags & 0x180u) != 0)
            {
                return ErrorCategory.HttpCode301_MovedPermanently;
            }
            if ((flags & 0x20u) != 0)
            {
                return ErrorCategory.HttpCode302_Found;
            }
            // Either bit matches. For example, 0x08 alone, or 0x200 alone, gives MultipleChoices
            // unless an earlier test has already matched.
            if ((flags & 0x208u) != 0)
            {
                return ErrorCategory.HttpCode300_MultipleChoices;
            }
            if ((flags & 0x04u) != 0)
            {
                return ErrorCategory.HttpCode201_Created;
            }
            // Reached when none of the tested bits are set, for example when flags is 0 or only
            // 0x01.
            return ErrorCategory.HttpCode0;
        }
    }
}
