// A stand-in for the GarreRia API server, whose renderer cannot be had here:
// POST /render answers with the very JPEG it was sent, in place of the photorealistic one.
var app = WebApplication.Create(args);
app.MapPost("/render", async (HttpRequest request) =>
{
    var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    return Results.File(body.ToArray(), "image/jpeg");
});
app.Run();
