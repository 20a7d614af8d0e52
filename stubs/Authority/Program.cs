/*
 * Starts the stand-in for the sign-in service (an OpenID Connect authority); it is no real
 * authority. Run it with: dotnet run --project stubs/Authority -- --urls http://127.0.0.1:5080
 */
Authority.AuthorityApp.Create(args).Run();
