// Namespace imported by GolemFirstTimeConnectedFloatingPanel; no type of it is used yet.
namespace JalvorixVideo.UnityBased
{
}
