// Stand-in for the office server: `dotnet run --project stubs/Server [--urls URL] [--Database FILE]`.
OfficeServer.Server.Start(args).WaitForShutdown();
