/*
 * Payment method codes whose int values are what the persistence layer stores and reads back;
 * Unspecified is the zero default.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace CysaRio.MyPolicy.Logic.Enum
{
    public enum PaymentMethodType
    {
        Unspecified = 0,

        [Display(Name = "Credit Card")]
        [Description("Credit Card")]
        CreditCard = 1,
        EFT = 2,
        Cash = 3,
        Check = 4
    }
}
