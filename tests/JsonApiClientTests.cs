/*
 * Tests JsonApiClient through TestClient, which opens up its protected URL, GET and PUT helpers
 * and fixes each query to id "a 1". The static constructor starts one PaymentServer on port 5081,
 * so all network tests share it and its stored bodies.
 */
using ALBELOR.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xunit;

public class Item
{
    public int ItemCount { get; set; }
}

class TestMessage<T> : Message<T>
{
    public override int GetCurrentVersion() => 1;
}

class TestClient : JsonApiClient
{
    private readonly int version;

    public TestClient(string baseUrl = "", JsonSerializerSettings? settings = null, int version = 1, string apiKey = "test-key") : base(baseUrl, apiKey)
    {
        // A null value is kept as is, and SerializerFollowsSettings expects plain property names
        // in that case.
        JsonSerializerSettings = settings!;
        this.version = version;
    }

    protected override JsonSerializerSettings JsonSerializerSettings { get; }

    /// <summary>
    /// The constructor's version goes into each written message, so version 2 stores data that
    /// fails DoesVersionMatch against TestMessage's 1.
    /// </summary>
    protected override Message<T> WrapData<T>(T data) => new TestMessage<T> { Version = version, Data = data };

    public string Url(Dictionary<string, string>? parameters, string[] parts) => parameters == null ? CombineUrl(parts) : CombineUrl(parameters, parts);

    public Task<Item?> Get(string endPoint) => GetDataAsync<TestMessage<Item>, Item>(endPoint, new() { ["id"] = "a 1" });

    public Task<string?> Put<T>(string endPoint, T data) => PutDataAsync(endPoint, new() { ["id"] = "a 1" }, data);
}

// One class, so the tests that read standard output or error never run in parallel.
public class JsonApiClientTests
{
    private const string ServerUrl = "http://localhost:5081/";

    static JsonApiClientTests()
    {
        PaymentServer.Start(ServerUrl);
    }

    [Theory]
    [InlineData("api/items/", new[] { "api", " ", "", "items/" }, null)]
    [InlineData("http://h/api/?a+b=1%262&c", new[] { "http://h/", "api" }, new[] { " a b ", " 1&2 ", "c", " " })]
    public void CombineUrlBuildsPathAndQuery(string expected, string[] parts, string[]? pairs)
    {
        // Pairs " a b ", " 1&2 ", "c", " " become two entries, and the expected URL shows them
        // trimmed and form-encoded as a+b=1%262, with blank-valued "c" left bare.
        var parameters = pairs?.Chunk(2).ToDictionary(pair => pair[0], pair => pair[1]);
        Assert.Equal(expected, new TestClient().Url(parameters, parts));
    }

    [Theory]
    [InlineData(true, "{\"item_count\":3}")]
    [InlineData(false, "{\"ItemCount\":3}")]
    public void SerializerFollowsSettings(bool snakeCase, string json)
    {
        var settings = new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() } };
        var client = new TestClient(settings: snakeCase ? settings : null);
        Assert.Equal(json, client.SerializeObject(new Item { ItemCount = 3 }));
        Assert.Equal(3, client.DeserializeObject<Item>(json).ItemCount);
    }

    [Fact]
    public async Task PutThenGetGivesTheSavedValue()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        var client = new TestClient(ServerUrl);
        // The PUT uses another key than the GET, since the server keys bodies by path and query
        // only and answers a POST with its body.
        Assert.Equal("{\"Version\":1,\"Data\":{\"ItemCount\":3}}", await new TestClient(ServerUrl, apiKey: "other-key").Put("saved", new Item { ItemCount = 3 }));
        Assert.Equal(3, (await client.Get("saved"))?.ItemCount);
        // A trailing slash comes before the query, and the space in "a 1" becomes "+".
        Assert.Contains($"GET /saved/?id=a+1 key: test-key{Environment.NewLine}", output.ToString());
    }

    [Fact]
    public async Task GetGivesNullOnFailure()
    {
        var error = new StringWriter();
        Console.SetError(error);
        var client = new TestClient(ServerUrl);
        await client.Put("text", "not an item");
        await new TestClient(ServerUrl, version: 2).Put("other-version", new Item());

        Assert.Null(await client.Get("missing"));
        Assert.Null(await client.Get("text"));
        Assert.Null(await client.Get("other-version"));
        Assert.Contains("Payment server version (2) does not match client version (1)", error.ToString());
    }

    [Fact]
    public async Task PutGivesNullWithoutServer()
    {
        Assert.Null(await new TestClient("http://localhost:1/").Put("items", new Item()));
    }
}
