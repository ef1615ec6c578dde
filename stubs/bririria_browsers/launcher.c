/*
 * Stand-in: the browser process's executable, bririria_browsers.exe. It runs the stand-in's
 * managed program (BririRiaBrowsers.exe beside it) inside this process, so that the process has
 * the browser's name, as the plugin looks it up.
 */
#include <limits.h>
#include <string.h>
#include <unistd.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/mono-config.h>

int main(int argc, char **argv)
{
    char program[PATH_MAX];
    ssize_t length = readlink("/proc/self/exe", program, sizeof(program) - 32);
    if (length <= 0)
        return 1;
    program[length] = '\0';
    strcpy(strrchr(program, '/') + 1, "BririRiaBrowsers.exe");

    mono_config_parse(NULL);
    MonoDomain *domain = mono_jit_init(program);
    MonoAssembly *assembly = mono_domain_assembly_open(domain, program);
    if (!assembly)
        return 1;
    argv[0] = program;
    int result = mono_jit_exec(domain, assembly, argc, argv);
    mono_jit_cleanup(domain);
    return result;
}
