// The app's start on the device stand-in: prints each screen and takes one typed line at a time.
using System;

var phone = new AndroidHost.Phone();
Console.Write(phone.Launch());
for (string line; !phone.Closed && (line = Console.ReadLine()) != null;)
    Console.Write(phone.Do(line));
