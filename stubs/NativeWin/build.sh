#!/bin/sh
# Builds the stand-in for the Windows DLLs: libwinstub.so from winstub.c, and mono.config, which is
# the system /etc/mono/config plus dllmap entries sending each function the add-in imports from a
# Windows DLL to libwinstub.so. Run programs with MONO_CONFIG=<this folder>/mono.config.
set -e
cd "$(dirname "$0")"
DIR="$(pwd)"
gcc -shared -fPIC -O2 -o libwinstub.so winstub.c
{
	sed '/<\/configuration>/d' /etc/mono/config
	while read -r DLL FUNCS; do
		echo "	<dllmap dll=\"i:$DLL\">"
		for F in $FUNCS; do
			echo "		<dllentry dll=\"$DIR/libwinstub.so\" name=\"$F\" target=\"$F\"/>"
		done
		echo "	</dllmap>"
	done <<LIST
user32.dll SetWindowsHookEx UnhookWindowsHookEx CallNextHookEx SendMessage PostMessage FindWindow SetForegroundWindow GetForegroundWindow IsWindow EnableWindow GetParent GetWindowRect GetWindowThreadProcessId GetClassName GetKeyboardState GetDC ReleaseDC
kernel32.dll GetCurrentThreadId
gdi32.dll GetDeviceCaps
uxtheme.dll SetWindowTheme
comctl32.dll ImageList_BeginDrag ImageList_EndDrag ImageList_DragEnter ImageList_DragLeave ImageList_DragMove ImageList_DragShowNolock
wininet.dll InternetSetCookieEx InternetGetCookieEx
LIST
	echo "	<dllmap dll=\"winstub\" target=\"$DIR/libwinstub.so\"/>"
	echo "</configuration>"
} > mono.config
