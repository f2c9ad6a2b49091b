using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalvozo.Pages;

// API’den dönen cevap modeli
public record RegisterResponse(
    [property: JsonPropertyName("success")] bool Success,
    [property: JsonPropertyName("ustaId")] int UstaId
);
