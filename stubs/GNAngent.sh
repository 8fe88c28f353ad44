#!/bin/sh
# Stand-in for Google Navigator's GNAngent.exe, another program that is not here.
# Laid at the path RunGNAgent waits for, it is started by it: it prints a line and writes GNAngent.ran
# into its working directory, as a trace that it ran.
echo "GNAngent stand-in started"
date > GNAngent.ran
