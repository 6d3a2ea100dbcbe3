// Stand-in for the back office: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// (what the app sends is kept under --runtime <folder>, by default runtime/ beside the program).
BackOffice.Server.Build(args).Run();
