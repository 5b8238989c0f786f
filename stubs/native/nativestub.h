/* Shared helper of the native stand-in for the Windows DLLs (see NativeStub.targets). */
#ifndef NATIVESTUB_H
#define NATIVESTUB_H

/* Windows path -> Linux path (malloc'd): '\' becomes '/', parts missing as written are matched
   case-insensitively in their folder. */
__attribute__((visibility("hidden"))) char *stub_path(const char *win);

#endif
