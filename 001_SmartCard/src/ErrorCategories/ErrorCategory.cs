namespace ErrorCategories
{
    /// <summary>
    /// The errorcode of a reply. HttpCode0 means no error; every other value is one.
    /// </summary>
    public enum ErrorCategory
    {
        HttpCode0 = 0,
        HttpCode200_OK = 200,
        HttpCode201_Created = 201,
        HttpCode202_Accepted = 202,
        HttpCode300_MultipleChoices = 300,
        HttpCode301_MovedPermanently = 301,
        HttpCode302_Found = 302,
        HttpCode303_SeeOther = 303,
        InternalError = 500
    }
}
