using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking;
