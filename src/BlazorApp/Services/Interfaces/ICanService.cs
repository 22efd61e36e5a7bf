/*
 * Common interface for reading CAN frames, either by polling ReadAsync or through the streamed
 * OnMessageReceived event.
 */
using BlazorApp.Models;

namespace BlazorApp.Services.Interfaces;

public interface ICanService
{
    Task InitAsync();
    Task<List<CanMessage>> ReadAsync();

    event Action<CanMessage>? OnMessageReceived;
    void StartStream();
    void StopStream();
}
