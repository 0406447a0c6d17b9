#!/bin/sh
# Stand-in for Internet Download Manager, which is not here: it downloads nothing and appends each
# call's arguments, a line a call, to the file that IDM_LOG names (idm.log beside this file by default).
printf "%s\n" "$*" >> "${IDM_LOG:-$(dirname "$0")/idm.log}"
