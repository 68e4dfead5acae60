/*
 * Stand-in for Windows' kernel32.dll: the one function that the backup program imports from it.
 * Built into kernel32.dll.so beside the program, where .NET looks for "kernel32.dll".
 * On Linux a console program already writes to the terminal of the process that started it, so
 * attaching to the parent's console has nothing left to do and succeeds.
 */
int AttachConsole(int processId)
{
    (void)processId;
    return 1;
}
