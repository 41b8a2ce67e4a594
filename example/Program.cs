// The start: boots the game against the stand-ins and prints its log until the town scene that the session names is
// loaded and the town's networked objects are spawned.
using System;
using DraroZo.Example;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

using (GameHost host = GameHost.Start())
{
    if (!host.RunUntil(() => host.InTown, TimeSpan.FromSeconds(60)))
    {
        Console.WriteLine("Example -- Timed out: active scene '" + SceneManager.GetActiveScene().name + "', " +
                          ClientScene.objects.Count + " networked objects");
        return 1;
    }
    Console.WriteLine("Example -- In the town: scene '" + SceneManager.GetActiveScene().name + "' loaded, " +
                      ClientScene.objects.Count + " networked objects spawned");
    return 0;
}
