/*
 * Holds one delivery row as mapped by the API service; only PaymentMethodName is transformed on
 * assignment.
 */
namespace DeliveryReport.Models;
public class HioposDelivery
{
    public DateTime DocumentDate { get; set; }
    public string DocumentNumber { get; set; }
    public DateTime EventDate { get; set; }
    public string DeliveryMan { get; set; }
    public decimal Amount { get; set; }

    public bool IsAssign { get; set; }

    public string ClientName { get; set; }
    public string ClientAddress { get; set; }

    // Normalized so that every summary built downstream sees one canonical spelling.
    private string _paymentMethodName = PaymentMethodNormalizer.Unknown;
    public string PaymentMethodName
    {
        get => _paymentMethodName;
        // Example: "visa" is stored as "Visa"; null or blank becomes Unknown.
        set => _paymentMethodName = PaymentMethodNormalizer.Normalize(value);
    }
}
