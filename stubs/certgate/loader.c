/*
 * Stand-in for the two kernel32.dll functions Certgate.Available calls, LoadLibrary and FreeLibrary, over the
 * platform loader (dlopen/dlclose); built into libcgloader.so, to which the dll map TALVORIX.Certgate.dll.config
 * points them. As Mono does, "name.dll" is looked up as libname.so, first in this file's folder (the program's), then
 * on the loader's path.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

void *LoadLibrary(const char *name)
{
	Dl_info self;
	char path[4096];
	const char *slash;
	void *h = NULL;
	int n = (int)strlen(name);
	if (n > 4 && strcasecmp(name + n - 4, ".dll") == 0) n -= 4;
	if (dladdr((void *)LoadLibrary, &self) && (slash = strrchr(self.dli_fname, '/'))) {
		snprintf(path, sizeof path, "%.*s/lib%.*s.so", (int)(slash - self.dli_fname), self.dli_fname, n, name);
		h = dlopen(path, RTLD_NOW);
	}
	snprintf(path, sizeof path, "lib%.*s.so", n, name);
	return h ? h : dlopen(path, RTLD_NOW);
}

int FreeLibrary(void *h)
{
	return dlclose(h) == 0;
}
