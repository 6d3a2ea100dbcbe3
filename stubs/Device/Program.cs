// The Device program: the phone on a terminal. It starts the app, prints each screen and reads the
// user's commands (see the README); dialogs and the media picker wait for an answer.
using Phone;

var dir = Environment.GetEnvironmentVariable("TELBEVO_DEVICE_DIR") is { Length: > 0 } d ? d : "device-data";
var session = Session.Start(dir);
int errorsShown = 0;

while (true)
{
    Console.WriteLine();
    Console.WriteLine(session.Render());
    lock (session.Errors)
        foreach (var error in session.Errors.Skip(errorsShown))
            Console.WriteLine("!! " + error);
    errorsShown = session.Errors.Count;

    var waiting = session.Question;
    Console.Write(waiting != null ? "answer> " : "> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit")
        break;
    try
    {
        if (waiting != null)
            session.Answer(line);
        else
            session.Run(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("?? " + e.Message);
    }
}
