// Replacement for the results web service that the clients call; see ResultsServer.
ResultsService.ResultsServer.Build(args).Run();
