/*
 * Holds report models: per-delivery-man totals with their orders, and single order lines.
 * GrandTotal and TotalAmount sum their dictionaries on every read, so they always match the
 * current entries and give 0 when empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeliveryReport.Models;
public sealed class DeliveryManAssignmentsSummary
{
    public string DeliveryMan { get; set; } = "";

    public Dictionary<string, decimal> Totals { get; set; } = new();
    /// <summary>
    /// Example: Totals holding 12.50 and 7.50 gives a GrandTotal of 20.00.
    /// </summary>
    public decimal GrandTotal => Totals.Values.Sum();

    public List<DeliveryOrderSummary> Orders { get; set; } = new();
    public int OrdersCount => Orders.Count;
}
public sealed class DeliveryOrderItem
{
    public string DocumentNumber { get; set; } = "";
    public DateTime DocumentDate { get; set; }
    public DateTime EventDate { get; set; }
    public decimal Amount { get; set; }
    public string PaymentMethodName { get; set; } = "";
}
public sealed class DeliveryOrderSummary
{
    public DateTime? DocumentDate { get; set; }
    public string DocumentNumber { get; set; } = "";

    public DateTime LastEventDate { get; set; }
    public Dictionary<string, decimal> Amounts { get; set; } = new();
    public decimal TotalAmount => Amounts.Values.Sum();

    public string ClientName { get; set; } = "";
    public string ClientAddress { get; set; } = "";
}
