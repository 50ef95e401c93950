/*
 * Saves two payments, each under the "payments" endpoint with its id as the "id" query value, then
 * looks up three ids and prints each amount or "not found". The base URL comes from the first
 * argument, or else it is the address PaymentServer.Main uses by default.
 */
using ALBELOR.API;

var client = new PaymentClient(args.Length > 0 ? args[0] : "http://localhost:5080/");
foreach (var payment in new[] { new Payment("p-1", 12.50m), new Payment("p 2", 7m) })
    Console.WriteLine($"saved: {await client.SaveAsync(payment)}");

foreach (var id in new[] { "p-1", "p 2", "p-3" })
{
    var payment = await client.FindAsync(id);
    Console.WriteLine(payment == null ? $"{id}: not found" : $"{id}: {payment.Amount}");
}

record Payment(string Id, decimal Amount);

class PaymentMessage<T> : Message<T>
{
    public override int GetCurrentVersion() => 1;
}

class PaymentClient : JsonApiClient
{
    public PaymentClient(string baseUrl) : base(baseUrl, "example-key")
    {
    }

    /// <summary>
    /// Version 1 equals PaymentMessage.GetCurrentVersion, so DoesVersionMatch holds for messages
    /// this client writes.
    /// </summary>
    protected override Message<T> WrapData<T>(T data) => new PaymentMessage<T> { Version = 1, Data = data };

    public Task<string?> SaveAsync(Payment payment) => PutDataAsync("payments", ById(payment.Id), payment);

    public Task<Payment?> FindAsync(string id) => GetDataAsync<PaymentMessage<Payment>, Payment>("payments", ById(id));

    private static Dictionary<string, string> ById(string id) => new() { ["id"] = id };
}
