/*
 * Every five seconds a coroutine overwrites FakeDataSource.MAP_COMMAND with a JSON command,
 * alternating pause and resume, starting with pause.
 */
using System.Collections;
using UnityEngine;

public class CommandInjector : MonoBehaviour
{
    /// <summary>
    /// True means the next write is pause.
    /// </summary>
    bool running = true;

    public CommandInjector()
    {
    }

    private void Start()
    {
        StartCoroutine(Injector());
    }

    private IEnumerator Injector()
    {
        while (true)
        {
            yield return new WaitForSeconds(5);
            if (running){
                FakeDataSource.MAP_COMMAND = "{\"command\":\"pause\",\"data1\":\"Jordan\",\"data2\":\"\",\"data3\":\"\"}";
            }
            else{
                FakeDataSource.MAP_COMMAND = "{\"command\":\"resume\",\"data1\":\"Jordan\",\"data2\":\"\",\"data3\":\"\"}";
            }
            // Toggling after each write gives pause at 5 seconds, resume at 10, pause at 15, and
            // so on.
            running = !running;
        }
    }
}
