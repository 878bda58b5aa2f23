@echo off
rem Stand-in for the program's installer, served by the update stand-in (stubs/WebServices).
rem It installs nothing: it prints the arguments it was started with and ends.
echo Stand-in installer started with: %*
